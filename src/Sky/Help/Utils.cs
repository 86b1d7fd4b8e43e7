/*
 * Static helpers for a Web Mercator map built from 256-pixel tiles, where zoom z is 256·2^z pixels
 * wide. They convert between degrees, tile indices and global pixels. They also estimate distance
 * and bearing with a series taken about the mean latitude on an ellipsoid with a 6378137 m
 * semi-major axis. Polygon area comes from spherical excess, the planar shoelace sum, or Heron
 * triangles whose sides come from the private distance overload.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using ImageQuantization;
using Sky.BaseTypes;
using Sky.Layers;
namespace Sky.Help
{
    public class Utils
    {
        /// <summary>
        /// Splits the joined x and y into three-character folder names, each followed by a
        /// backslash; x 12 and y 345 give 123\45\, and two empty strings give an empty path.
        /// </summary>
        public static string GetTilePath(string x, string y)
        {
            string path = x + y;
            StringBuilder build = new StringBuilder();
            for (int i = 0; i < path.Length; i += 3)
            {
                int restlength = path.Length - i >= 3 ? 3 : path.Length - i;
                string subStr = path.Substring(i, restlength);
                build.Append(subStr).Append("\\");
            }
            return build.ToString();
        }
        #region 屏幕->世界坐标(经纬度)
        /// <summary>
        /// Inverse of the Mercator Y mapping: mLat is a global pixel row, m runs from 0 at the top
        /// edge to 2 at the bottom, and the asin term equals asin(tanh(π(1 - m))). The middle row,
        /// 128·2^zoom, gives latitude 0, and row 0 gives about 85.05 degrees.
        /// </summary>
        public static double getWGS84Latitude(double mLat, int zoom)
        {
            const double PI = 3.1415926535897932384626;
            double scale = Math.Pow(2, zoom);
            double m = mLat * 2 / scale / 256;
            double ty = (1 - m) * PI;
            ty = ty * 2;
            double ey = Math.Pow(Math.E, ty);
            double arc = Math.Asin((ey - 1) / (ey + 1));
            double lat = arc * 180 / Math.PI;
            return lat;
        }

        /// <summary>
        /// Returns Y in tile units rather than pixels: mt is the Mercator ordinate, written as
        /// 0.5·ln((1+sin)/(1-sin)), mapped so the top edge is 0 and the bottom is 2^zoom; latitude
        /// 0 at zoom 2 gives 2.
        /// </summary>
        public static double getMercatordlat(double lati, int zoom)
        {
            const double PI = 3.1415926535897932384626;
            double latitude = lati;
            if (latitude > 90) latitude -= 180;
            if (latitude < -90) latitude += 180;
            double rad = (latitude * PI / 180.0);
            double mt = (0.5 * Math.Log((1 + Math.Sin(rad)) / (1 - Math.Sin(rad))));
            double enc = Math.Pow(2, zoom);
            double m = (1 - mt / PI) / 2 * enc;
            return m;
        }

        public static int getMercatorLatitude(double lati, int zoom)
        {
            // The cast truncates toward zero, which gives the tile row that contains the latitude.
            int mLatitude = (int)getMercatordlat(lati, zoom);
            return mLatitude;
        }

        // relative hot to get a tile for mercator projection
        public static int getMercatorLongitude(double longi, int zoom)
        {
            // Wraps the longitude by one turn into ±180, so 190 becomes -170, then scales it from
            // 0 to 2^zoom; longitude 0 at zoom 1 gives column 1.
            if (longi > 180) longi -= 360;
            if (longi < -180) longi += 360;
            double x = (longi + 180) / 360;
            return (int)(x * Math.Pow(2, zoom));
        }

        public static double getWGS84Longitude(double mLon, int zoom)
        {
            // mLon is a global pixel column, so pixel 128 at zoom 0 gives 128·360/256 - 180 = 0
            // degrees.
            double X = mLon / Math.Pow(2, zoom);
            return X * 360 / 256 - 180;
        }

        public static LonLat ProjectPixelPointToLonLat(Pixel pixel, int zoom)
        {
            double Longitude = getWGS84Longitude(pixel.X, zoom);
            double Latitude = getWGS84Latitude(pixel.Y, zoom);
            return new LonLat(Longitude, Latitude);
        }

        public static Pixel LonlatToProjectPixelPoint(LonLat lonlat, int zoom)
        {
            double enc = Math.Pow(2, zoom);
            // Unlike getMercatorLongitude, this does not wrap the longitude, and both results are
            // truncated to whole pixels; longitude 0 at zoom 0 gives x 128.
            double x = 256 * (1 * (180 + lonlat.Lon) / 360 * enc);
            double y = 256 * getMercatordlat(lonlat.Lat, zoom);
            return new Pixel((int)x, (int)y);
        }

        public static int[] coord_to_tile(Pixel pixel)
        {
            // Math.Floor puts negative pixels in the tile to the left or above; pixel (300, 600)
            // gives tile (1, 2), and pixel -1 gives -1.
            int[] rect = new int[2]
            {
        (int)Math.Floor(pixel.X/256.0),
        (int)Math.Floor(pixel.Y/256.0)
            };
            return rect;
        }
        #endregion

        #region 面积 长度 距离 角度 计算

        #region 空间大地线计算
        /// <summary>
        /// 空间大地线计算
        /// </summary>
        /// <param name="latStart">起点纬度 (0~pi/2)</param>
        /// <param name="lonStart">起点经度 (0~pi)</param>
        /// <param name="latEnd">终点纬度</param>
        /// <param name="lonEnd">终点经度</param>
        /// <param name="dist">距离惯例</param>
        /// <param name="angle">方位角</param>
        public static void GeodesicLine(double latStart, double lonStart, double latEnd, double lonEnd, ref double dist, ref double angle)
        {

            // f enters the formulas as the squared eccentricity in c = sqrt(1 - f·sin²lat), and
            // pow2 = sqrt(f/(1 - f)) scales cos(lat) into m.
            double f = 0.0066943799013;     //扁率
            double pow2 = Math.Pow(f / (1 - f), 0.5);

            double a = 6378137;             //采用的是WGS-84坐标系，64位长精度浮点，a：长1/2轴， b：短1/2轴

            double lat = 0.5 * (latStart + latEnd);  //高斯投影纬度的平均值

            // Here B is the longitude difference and L the latitude difference, both in radians,
            // each taken as end minus start.
            double B = lonEnd - lonStart;
            double L = latEnd - latStart;

            double t = Math.Tan(lat);
            double m = pow2 * Math.Cos(lat);

            double c = Math.Pow(1 - f * Math.Pow(Math.Sin(lat), 2), 0.5);
            double Rm = a / c;
            double Rn = Math.Pow(c * c * (1 + pow2 * pow2), 0.5);    //卯酉圈带曲率半径     

            double Mm = Rm * Math.Cos(lat);                         //计算经度L方向上的弧长系数
            double Ma = Mm * (1 - m * m - 9 * m * m * t * t) / 24;
            double Mc = Rm * Math.Pow(Math.Cos(lat), 3) * t * t / 24;

            double Nm = Rm / (Rn * Rn);                            //计算纬度L方向上的弧长系数
            double Na = Rm * Math.Pow(Math.Cos(lat), 2) * (-2 - 3 * t * t + 3 * t * t * m * m) / 24;
            double Nc = Rm * (m * m - t * t * m * m) / 8;

            // A is the east-west arc and C the north-south arc, in metres because a is in metres;
            // A is odd in B and C is odd in L, so reversing a direction flips the sign.
            double A = Mm * B + Ma * L * L * B + Mc * Math.Pow(B, 3);   //A，C：在经度方向上长度和纬度方向上的弧长
            double C = Nm * L + Na * L * B * B + Nc * Math.Pow(L, 3);


            double Bg = t * Math.Cos(lat);              //计算方位角偏导， Ba：经度偏导， Bc：纬度偏导
            double Ba = Math.Cos(lat) * t * (3 + 2 * m * m - 2 * Math.Pow(m, 4)) / 24;
            double Bc = Math.Pow(Math.Cos(lat), 3) * t * (1 + m * m) / 12;

            // Bz collects the bearing correction terms, and half of it is subtracted from the
            // bearing at the end.
            double Bz = Bg * B + Ba * L * L * B + Bc * Math.Pow(B, 3);

            // Atan2 keeps the quadrant of the bearing; dividing by its cosine fails when C is
            // zero, so an east-west segment takes the longitude arc, as the LonLat overload does.
            angle = Math.Atan2(A, C);           //计算方位角
            // Since cos(atan2(A, C)) is C/√(A²+C²), this yields √(A²+C²) for any nonzero C; A = 3
            // and C = 4 give angle ≈ 0.6435, cosine 0.8 and distance 5.
            dist = C / Math.Cos(angle);         //计算长度, 大地线
            if (C == 0)
            {
                dist = Math.Abs(A);
            }
            angle = angle - 0.5 * Bz;
        }
        #endregion


        /// <summary>
        /// 面积计算
        /// </summary>
        /// <param name="PointX">地物点X坐标集合</param>
        /// <param name="PointY">地物点Y坐标集合</param>
        /// <param name="MapUnits">地图测量类型,DEGREES返回值为面积，其它返回地形图上的面积值</param>
        /// <returns></returns>
        public static double calcArea(LonLat[] lonlats, string MapUnits)
        {
            // Copies the coordinates into two parallel ArrayLists, X from Lon and Y from Lat,
            // which the other overload unboxes with a (double) cast.
            ArrayList PointX = new ArrayList();
            ArrayList PointY = new ArrayList();
            for (int i = 0; i < lonlats.Length; i++)
            {
                PointX.Add(lonlats[i].Lon);
                PointY.Add(lonlats[i].Lat);
            }
            return calcArea(PointX, PointY, MapUnits);
        }
        /// <summary>
        /// Needs at least three points and returns 0 otherwise. DEGREES selects the spherical
        /// method, with the result in square metres; any other value gives the signed planar area
        /// in squared input units.
        /// </summary>
        public static double calcArea(ArrayList PointX, ArrayList PointY, string MapUnits)
        {
            int length = PointX.Count;
            if (length > 2)
            {
                double area = 0;
                if (MapUnits == "DEGREES")
                {
                    double beforePointX, beforePointY, midPointX, midPointY, nextPointX, nextPointY;                    //i-1，i，i+1km经纬度
                    double pbX, pbY, pbZ, mbX, mbY, mbZ, pmX, pmY, pmZ, npX, npY, npZ, nmX, nmY, nmZ, i12, i13, det, sita, mcX, mcY, mcZ, ncX, ncY, ncZ, Aplane;                                   //b：基点，m：中心点，state：飞机坐标， sita：i-1 ,i到i+1，i之间的夹角
                    //i-1和i+1是正数表示逆时针，为负数表示顺时针；i-1和i+1平行时，为-PI表示往回绕，PI表示继续往前
                    double zf = 0, hox = 0;                                     //zf：正数个数，fl：负数个数，hox：多余角的值
                    int n1 = 0;
                    int n2 = 0;
                    double R = 6378137;                                     //地球半径
                    // Each vertex is paired with its neighbours, wrapping around, so vertex 0
                    // takes the last point as its predecessor and the last point takes vertex 0 as
                    // its successor.
                    for (int i = 0; i < length; i++)
                    {
                        if (i == 0)
                        {
                            beforePointX = (double)PointX[length - 1] * Math.PI / 180;
                            beforePointY = (double)PointY[length - 1] * Math.PI / 180;
                            midPointX = (double)PointX[0] * Math.PI / 180;
                            midPointY = (double)PointY[0] * Math.PI / 180;
                            nextPointX = (double)PointX[1] * Math.PI / 180;
                            nextPointY = (double)PointY[1] * Math.PI / 180;
                        }
                        else if (i == length - 1)
                        {
                            beforePointX = (double)PointX[i - 1] * Math.PI / 180;
                            beforePointY = (double)PointY[i - 1] * Math.PI / 180;
                            midPointX = (double)PointX[i] * Math.PI / 180;
                            midPointY = (double)PointY[i] * Math.PI / 180;
                            nextPointX = (double)PointX[0] * Math.PI / 180;
                            nextPointY = (double)PointY[0] * Math.PI / 180;
                        }
                        else
                        {
                            beforePointX = (double)PointX[i - 1] * Math.PI / 180;
                            beforePointY = (double)PointY[i - 1] * Math.PI / 180;
                            midPointX = (double)PointX[i] * Math.PI / 180;
                            midPointY = (double)PointY[i] * Math.PI / 180;
                            nextPointX = (double)PointX[i + 1] * Math.PI / 180;
                            nextPointY = (double)PointY[i + 1] * Math.PI / 180;
                        }
                        // Converts longitude and latitude to unit vectors on the sphere: pb for
                        // the current vertex, pm for the previous one and np for the next.
                        pbX = Math.Cos(midPointY) * Math.Cos(midPointX);
                        pbY = Math.Cos(midPointY) * Math.Sin(midPointX);
                        pbZ = Math.Sin(midPointY);
                        pmX = Math.Cos(beforePointY) * Math.Cos(beforePointX);
                        pmY = Math.Cos(beforePointY) * Math.Sin(beforePointX);
                        pmZ = Math.Sin(beforePointY);
                        npX = Math.Cos(nextPointY) * Math.Cos(nextPointX);
                        npY = Math.Cos(nextPointY) * Math.Sin(nextPointX);
                        npZ = Math.Sin(nextPointY);
                        // i12 and i13 stretch each neighbour along its ray until it meets the
                        // plane tangent at pb, where pb·(i·p) equals |pb|²; mc and nc are then the
                        // tangent directions toward the previous and next vertex.
                        i12 = (pbX * pbX + pbY * pbY + pbZ * pbZ) / (pbX * pmX + pbY * pmY + pbZ * pmZ);
                        i13 = (pbX * pbX + pbY * pbY + pbZ * pbZ) / (pbX * npX + pbY * npY + pbZ * npZ);
                        mcX = i12 * pmX - pbX;
                        mcY = i12 * pmY - pbY;
                        mcZ = i12 * pmZ - pbZ;
                        ncX = i13 * npX - pbX;
                        ncY = i13 * npY - pbY;
                        ncZ = i13 * npZ - pbZ;
                        sita = (ncX * mcX + ncY * mcY + ncZ * mcZ) / (Math.Sqrt(ncX * ncX + ncY * ncY + ncZ * ncZ) * Math.Sqrt(mcX * mcX + mcY * mcY + mcZ * mcZ));
                        sita = Math.Acos(sita);
                        // nm is nc × mc, and because both lie in the tangent plane it is parallel
                        // to pb; det, its ratio to any nonzero component of pb, carries the sign
                        // of the turn at this vertex.
                        nmX = (ncY * mcZ - ncZ * mcY);
                        nmY = -(ncX * mcZ - ncZ * mcX);
                        nmZ = ncX * mcY - ncY * mcX;
                        if (pbX != 0)
                            det = nmX / pbX;
                        else if (pbY != 0)
                            det = nmY / pbY;
                        else
                            det = nmZ / pbZ;
                        if (det > 0)
                        {
                            zf = zf + sita;
                            n1 = n1 + 1;
                        }
                        else
                        {
                            hox = hox + sita;
                            n2 = n2 + 1;
                        }
                    }
                    // Takes the larger angle sum as the interior side and replaces each angle in
                    // the other group with 2π minus that angle; a tie takes the second branch.
                    // Four angles of π/2 + ε, all with det > 0, give 2π + 4ε and an area of 4ε·R².
                    if (zf > hox)
                        Aplane = zf + (2 * Math.PI * n2 - hox);
                    else
                        Aplane = 2 * Math.PI * n1 - zf + hox;
                    // This is the spherical excess: the sum of interior angles minus (n - 2)π,
                    // multiplied by R squared.
                    area = (Aplane - (length - 2) * Math.PI) * R * R;
                }
                else
                {
                    // Shoelace sum over edges from the previous vertex to the current one,
                    // starting with the closing edge; triangle (0,0), (1,0), (0,1) gives 0 + 0 +
                    // 1, halved to 0.5, and the reverse order gives -0.5.
                    int before = length - 1;
                    for (int i = 0; i < length; i++)
                    {
                        double BPointX, BPointY, NPointX, NPointY;
                        BPointX = (double)PointX[before];
                        BPointY = (double)PointY[before];
                        NPointX = (double)PointX[i];
                        NPointY = (double)PointY[i];
                        area += (BPointX * NPointY - NPointX * BPointY);
                        before = i;
                    }
                    area /= 2;
                }
                return area;
            }
            return 0;
        }
        #region 空间面积计算
        public static void GeodesicLine(LonLat lonlatStart, LonLat lonlatEnd,ref double dist,ref double angle)
        {
            // Uses the same series as the radian overload after converting degrees to radians, but
            // here the bearing correction is applied before the special cases.
            double latStart = lonlatStart.Lat * Math.PI / 180;
            double lonStart = lonlatStart.Lon * Math.PI / 180;
            double latEnd = lonlatEnd.Lat * Math.PI / 180;
            double lonEnd = lonlatEnd.Lon * Math.PI / 180;
            double f = 0.0066943799013;     //扁率
            double pow2 = Math.Pow(f / (1 - f), 0.5);

            double a = 6378137;             //采用的是WGS-84坐标系，64位长精度浮点，a：长1/2轴， b：短1/2轴

            double lat = 0.5 * (latStart + latEnd);  //高斯投影纬度的平均值

            double B = lonEnd - lonStart;
            double L = latEnd - latStart;

            double t = Math.Tan(lat);
            double m = pow2 * Math.Cos(lat);

            double c = Math.Pow(1 - f * Math.Pow(Math.Sin(lat), 2), 0.5);
            double Rm = a / c;
            double Rn = Math.Pow(c * c * (1 + pow2 * pow2), 0.5);    //卯酉圈带曲率半径     

            double Mm = Rm * Math.Cos(lat);                         //计算经度L方向上的弧长系数
            double Ma = Mm * (1 - m * m - 9 * m * m * t * t) / 24;
            double Mc = Rm * Math.Pow(Math.Cos(lat), 3) * t * t / 24;

            double Nm = Rm / (Rn * Rn);                            //计算纬度L方向上的弧长系数
            double Na = Rm * Math.Pow(Math.Cos(lat), 2) * (-2 - 3 * t * t + 3 * t * t * m * m) / 24;
            double Nc = Rm * (m * m - t * t * m * m) / 8;

            double A = Mm * B + Ma * L * L * B + Mc * Math.Pow(B, 3);   //A，C：在经度方向上长度和纬度方向上的弧长
            double C = Nm * L + Na * L * B * B + Nc * Math.Pow(L, 3);


            double Bg = t * Math.Cos(lat);              //计算方位角偏导， Ba：经度偏导， Bc：纬度偏导
            double Ba = Math.Cos(lat) * t * (3 + 2 * m * m - 2 * Math.Pow(m, 4)) / 24;
            double Bc = Math.Pow(Math.Cos(lat), 3) * t * (1 + m * m) / 12;

            double Bz = Bg * B + Ba * L * L * B + Bc * Math.Pow(B, 3);

            angle = Math.Atan2(A, C);           //计算方位角
            dist = C / Math.Cos(angle);         //计算长度, 大地线
            angle = angle - 0.5 * Bz;

            // With A zero the distance is the latitude arc, and with C zero it is the longitude
            // arc; both zero gives 0, and the final Abs removes any sign either branch carries.
            if (A == 0)
            {
                dist = C;
            }
            if (C == 0)
            {
                dist = A;
            }
            dist = Math.Abs(dist);
        }
        /// <summary>
        /// Distance only. An east-west segment has no latitude arc, so it takes the longitude arc,
        /// as the public overload does.
        /// </summary>
        private static double GeodesicLine(LonLat lonlatStart, LonLat lonlatEnd)
        {
            double dist;
            double latStart = lonlatStart.Lat * Math.PI / 180;
            double lonStart = lonlatStart.Lon * Math.PI / 180;
            double latEnd = lonlatEnd.Lat * Math.PI / 180;
            double lonEnd = lonlatEnd.Lon * Math.PI / 180;
            double f = 0.0066943799013;     //扁率
            double pow2 = Math.Pow(f / (1 - f), 0.5);

            double a = 6378137;             //采用的是WGS-84坐标系，64位长精度浮点，a：长1/2轴， b：短1/2轴

            double lat = 0.5 * (latStart + latEnd);  //高斯投影纬度的平均值

            double B = lonEnd - lonStart;
            double L = latEnd - latStart;

            double t = Math.Tan(lat);
            double m = pow2 * Math.Cos(lat);

            double c = Math.Pow(1 - f * Math.Pow(Math.Sin(lat), 2), 0.5);
            double Rm = a / c;
            double Rn = Math.Pow(c * c * (1 + pow2 * pow2), 0.5);    //卯酉圈带曲率半径     

            double Mm = Rm * Math.Cos(lat);                         //计算经度L方向上的弧长系数
            double Ma = Mm * (1 - m * m - 9 * m * m * t * t) / 24;
            double Mc = Rm * Math.Pow(Math.Cos(lat), 3) * t * t / 24;

            double Nm = Rm / (Rn * Rn);                            //计算纬度L方向上的弧长系数
            double Na = Rm * Math.Pow(Math.Cos(lat), 2) * (-2 - 3 * t * t + 3 * t * t * m * m) / 24;
            double Nc = Rm * (m * m - t * t * m * m) / 8;

            double A = Mm * B + Ma * L * L * B + Mc * Math.Pow(B, 3);   //A，C：在经度方向上长度和纬度方向上的弧长
            double C = Nm * L + Na * L * B * B + Nc * Math.Pow(L, 3);
            
            
            double Bg = t * Math.Cos(lat);              //计算方位角偏导， Ba：经度偏导， Bc：纬度偏导
            double Ba = Math.Cos(lat) * t * (3 + 2 * m * m - 2 * Math.Pow(m, 4)) / 24;
            double Bc = Math.Pow(Math.Cos(lat), 3) * t * (1 + m * m) / 12;

            double Bz = Bg * B + Ba * L * L * B + Bc * Math.Pow(B, 3);

            // As in the public overloads, this yields √(A²+C²) for nonzero C, and only the
            // distance is returned.
            double angle = Math.Atan2(A, C);           //计算方位角
            dist = C / Math.Cos(angle);         //计算长度
            if (C == 0)
            {
                dist = Math.Abs(A);
            }
            return dist;
        }
        /// <summary>
        /// 根据三条边计算面积(三角形为最小单元)，用于空间面积
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="area"></param>
        public static void GeodesicArea(LonLat p1, LonLat p2, LonLat p3, ref double area)
        {
            // Takes the side lengths from the private overload and applies Heron's formula with
            // semi-perimeter p; collinear points give about zero.
            double a = GeodesicLine(p1, p2);
            double b = GeodesicLine(p1, p3);
            double c = GeodesicLine(p2, p3);
            double p = (a + b + c) / 2;
            area = Math.Sqrt(p * (p - a) * (p - b) * (p - c));
        }
        public static void GeodesicArea(LonLat[] lonlats, ref double area)
        {
            area = 0;
            if (lonlats.Length < 3)
            {
                return;
            }
            // Fans triangles out from the first vertex: four points sum (0, 1, 2) and (0, 2, 3).
            // Each term is non-negative, so the total equals the polygon's area when the triangles
            // do not overlap, as in a convex polygon.
            for (int i = 0; i < lonlats.Length-2; i++)
            {
                double a = GeodesicLine(lonlats[0], lonlats[i + 1]);
                double b = GeodesicLine(lonlats[0], lonlats[i + 2]);
                double c = GeodesicLine(lonlats[i + 1], lonlats[i + 2]);
                double p = (a + b + c) / 2;
                area += Math.Sqrt(p * (p - a) * (p - b) * (p - c));
            }
        }
        public static void GeodesicLine(LonLat[] lonlats,ref double Length)
        {
            Length = 0;
            if (lonlats.Length < 2)
            {
                return;
            }
            LonLat prev = lonlats[0];
            // The loop starts at 0, so the first step measures lonlats[0] to itself; there A and C
            // are both 0, and the C == 0 branch adds 0.
            for (int i = 0; i < lonlats.Length; i++)
            {
                Length += GeodesicLine(prev, lonlats[i]);
                prev = lonlats[i];

            }
        }
        #endregion

        #endregion
    }
}
