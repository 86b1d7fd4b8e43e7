/*
 * Stores a longitude/latitude pair and converts single decimal-degree values to and from a
 * degrees-and-minutes text form such as 116°07.5′. GetLonLat reverses GetDegrees, so -12.25 prints
 * as -13°45′, which parses back to -13 + 45/60 = -12.25.
 */
using System;

namespace Sky.BaseTypes
{
    public class LonLat
    {
        private double lon;
        public double Lon
        {
            get { return lon; }
            set { lon = value; }
        }

        private double lat;
        public double Lat
        {
            get { return lat; }
            set { lat = value; }
        }

        public LonLat(double lon, double lat)
        {
            this.lon = lon;
            this.lat = lat;
        }


        /// <summary>
        /// 从10进制经纬度获取度 经纬度(度′)
        /// </summary>
        /// <param name="lonlat"></param>
        /// <returns></returns>
        public static string GetDegrees(double lonlat)
        {
            // Rounding and then stepping down gives the floor, so negative values work too. For
            // example, -12.25 rounds to -12, which is above -12.25, so du becomes -13 and the
            // minutes are (-12.25 + 13) * 60 = 45.
            int du = (int)Math.Round(lonlat);
            if (lonlat < du) du--;

            double fen = (lonlat - du) * 60;


            // Minutes under 10 get a leading zero, and exactly zero prints as 00. For example,
            // 116.125 gives 116°07.5′, with minutes rounded to 4 decimals.
            if (fen < 10)
            {
                if (fen == 0)
                {
                    return du.ToString() + "°" + "00" + "′";
                }

                return du.ToString() + "°0" + Math.Round(fen, 4).ToString() + "′";
            }
            return du.ToString() + "°" + Math.Round(fen, 4).ToString() + "′";
        }


        /// <summary>
        /// 从度分格式(度°分′)获取10进制经纬度
        /// </summary>
        /// <param name="Degrees"></param>
        /// <returns></returns>
        public static double GetLonLat(string Degrees)
        {
            
            // Input without a degree sign, or not ending in the minute sign, returns 0. Parts that
            // are not numbers make double.Parse throw FormatException. Example: 116°07.5′ gives
            // 116 + 7.5/60 = 116.125.
            if (Degrees.Contains("°") && Degrees.EndsWith("′"))
            {
                string[] a = Degrees.Split('°');
                double du = double.Parse(a[0]);

                string[] b = a[1].Split('′');
                string fen = b[0];
                if (fen.StartsWith("0"))
                {
                    fen = fen.Substring(1);
                }
                
                double t = double.Parse(fen);

                double v = t / 60;

                double dd = du + v;

                return Math.Round(dd, 10);

            }
            else
            {
                return 0;
            }
        }

        public override string ToString()
        {
            return lon.ToString()+","+lat.ToString();
        }
    }
}
