/*
 * Reads and writes a line-based download-task file. FileTask loads the text, splits it into lines
 * and dispatches each line on its leading tag to fill one of four fields. Task, TaskType,
 * TaskCompleted and TaskSave each write, through ToString, a comma-separated line that starts with
 * the tag Parse looks for. Values are written and read with current-culture ToString and Parse, so
 * a file reads back as written only under the same culture settings. When a tag appears on several
 * lines, the last readable one wins. A field whose line is absent keeps its earlier value, which
 * is null for a new FileTask.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MapLib.Sky.Tools;

namespace MapLib.Files
{
    #region 任务

    /// <summary>
    /// 表示下载任务
    /// </summary>
    public class FileTask
    {
        /// <summary>
        /// 任务
        /// </summary>
        public Task Taskinfo;

        /// <summary>
        /// 地图类型
        /// </summary>
        public TaskType Tasktype;

        /// <summary>
        /// 任务完成
        /// </summary>
        public TaskCompleted Taskcompleted;

        /// <summary>
        /// 任务保存
        /// </summary>
        public TaskSave Tasksave;

        /// <summary>
        /// 从文件中读取
        /// </summary>
        /// <param name="fileName"></param>
        public FileTask(string fileName)
        {
            // The result of ReadConfig is dropped here; when the file is missing or cannot be
            // read, the four fields simply stay null, so callers have to check them before use.
            ReadConfig(fileName);
        }

        /// <summary>
        /// 读取配置文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool ReadConfig(string fileName)
        {
            // Declared outside the try so the finally block can still close the reader when
            // ReadToEnd throws.
            StreamReader sr = null;

            try
            {
                // A missing file gives false without an exception. Only IOException is caught
                // below; other exceptions from opening or reading, such as a denied access, reach
                // the caller.
                if (!File.Exists(fileName))
                    return false;
                sr = new StreamReader(fileName);
                string res = sr.ReadToEnd();
                sr.Close();

                if (res == null)
                    return false;
                // Parse's result is returned as is, so false can also mean the text was read but a
                // line was rejected.
                return Parse(res);
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                if (sr != null)
                {
                    // This also runs after the Close above on the normal path; closing a
                    // StreamReader a second time is allowed, so that path is unaffected.
                    sr.Close();
                }
            }
        }

        /// <summary>
        /// 分析
        /// </summary>
        /// <param name="receiveString"></param>
        /// <returns></returns>
        public bool Parse(string receiveString)
        {
            char[] splitchar = { '\r', '\n' };
            // Splitting on \r and \n separately turns each "\r\n" into an empty string between two
            // lines; an empty string starts with no tag, falls through every branch and is
            // ignored.
            string[] lines = receiveString.Split(splitchar);//分割整体信息  
            // Cleared when a line cannot be read, so the result tells whether every line was.
            bool parsed = true;

            foreach (string s in lines)
            {
                try
                {
                    // Tags are matched by prefix and case-sensitively. None of the four tags is a
                    // prefix of another, so the order of the branches does not change which one
                    // runs.
                    if (s.StartsWith("TaskInfo"))//任务
                    {
                        string[] a = s.Split(new char[] { ',' });
                        // Exactly ten parts are needed: the tag, then savePath, TaskName,
                        // StartTime, zoomMin, zoomMax, top, bottom, left and right, the order
                        // Task.ToString writes. A bad date, int or double throws, is caught below,
                        // and Taskinfo keeps its earlier value.
                        if (a.Length == (10))
                        {
                            this.Taskinfo = new Task(a[1], a[2], DateTime.Parse(a[3]),
                                int.Parse(a[4]), int.Parse(a[5]),
                                double.Parse(a[6]), double.Parse(a[7]),
                                double.Parse(a[8]), double.Parse(a[9]));
                        }
                        else
                        {
                            // A wrong field count ends the whole parse at once: later lines are
                            // not read, and fields set by earlier lines stay as they are.
                            this.Taskinfo = null;
                            return false;
                        }
                    }
                    //读取下载类型
                    else if (s.StartsWith("TaskType"))
                    {
                        string[] a = s.Split(new char[] { ',' });

                        // At least one part after the tag is needed. TaskType.ToString ends with a
                        // comma, so "TaskType,roadmap," splits into three parts, the last one
                        // empty; that empty part matches no name and is dropped.
                        if (a.Length > 1)
                        {
                            List<MapType> types = new List<MapType>();
                            // Each part is compared case-sensitively with the names of these six
                            // MapType values. A part that matches none of them is skipped without
                            // error, so the list can come out empty.
                            for (int i = 1; i < a.Length; i++)
                            {
                                if (a[i] == MapType.roadmap.ToString())
                                {
                                    types.Add(MapType.roadmap);
                                }
                                else if (a[i] == MapType.satellite.ToString())
                                {
                                    types.Add(MapType.satellite);
                                }
                                else if (a[i] == MapType.terrain.ToString())
                                {
                                    types.Add(MapType.terrain);
                                }
                                else if (a[i] == MapType.location.ToString())
                                {
                                    types.Add(MapType.location);
                                }
                                else if (a[i] == MapType.baidumap.ToString())
                                {
                                    types.Add(MapType.baidumap);
                                }
                                else if (a[i] == MapType.baidusatemap.ToString())
                                {
                                    types.Add(MapType.baidusatemap);
                                }
                            }
                            this.Tasktype = new TaskType(types);
                        }
                        else
                        {
                            // A bare "TaskType" line is treated like a short TaskInfo line: the
                            // parse stops and returns false.
                            this.Tasktype = null;
                            return false;
                        }
                    }
                    //读取完成地图类型
                    else if (s.StartsWith("TaskCompleted"))
                    {

                        string[] a = s.Split(new char[] { ',' });

                        // The time plus at least one more part is needed. TaskCompleted.ToString
                        // ends with a comma, so an entry with no types writes "TaskCompleted,T,"
                        // (T being the time), which splits into three parts and reads back with an
                        // empty type list.
                        if (a.Length > 2)
                        {
                            // DateTime.Parse uses the current culture. A file written under
                            // another culture's date format can throw here; the whole line is
                            // then ignored and Parse gives false.
                            DateTime time = DateTime.Parse(a[1]);
                            List<MapType> uptypes = new List<MapType>();
                            for (int i = 2; i < a.Length; i++)
                            {
                                if (a[i] == MapType.roadmap.ToString())
                                {
                                    uptypes.Add(MapType.roadmap);
                                }
                                else if (a[i] == MapType.satellite.ToString())
                                {
                                    uptypes.Add(MapType.satellite);
                                }
                                else if (a[i] == MapType.terrain.ToString())
                                {
                                    uptypes.Add(MapType.terrain);
                                }
                                else if (a[i] == MapType.location.ToString())
                                {
                                    uptypes.Add(MapType.location);
                                }
                                else if (a[i] == MapType.baidumap.ToString())
                                {
                                    uptypes.Add(MapType.baidumap);
                                }
                                else if (a[i] == MapType.baidusatemap.ToString())
                                {
                                    uptypes.Add(MapType.baidusatemap);
                                }

                            }
                            this.Taskcompleted = new TaskCompleted(time, uptypes);
                        }
                        else
                        {
                            // Unlike TaskInfo and TaskType, a short TaskCompleted line only clears
                            // the field; parsing goes on and the overall result can still be true.
                            this.Taskcompleted = null;
                        }
                    }
                    else if (s.StartsWith("TaskSave"))
                    {
                        string[] a = s.Split(new char[] { ',' });

                        // Six parts, as TaskSave.ToString writes them: the tag, SaveTime, the map
                        // type, zoom, x and y.
                        if (a.Length == 6)
                        {
                            // An unrecognised type name in a[2] falls back to roadmap instead of
                            // failing the line.
                            MapType t = MapType.roadmap;
                            if (a[2] == MapType.roadmap.ToString())
                            {
                                t = MapType.roadmap;
                            }
                            else if (a[2] == MapType.satellite.ToString())
                            {
                                t = MapType.satellite;
                            }
                            else if (a[2] == MapType.terrain.ToString())
                            {
                                t = MapType.terrain;
                            }
                            else if (a[2] == MapType.location.ToString())
                            {
                                t = MapType.location;
                            }
                            else if (a[2] == MapType.baidumap.ToString())
                            {
                                t = MapType.baidumap;
                            }
                            else if (a[2] == MapType.baidusatemap.ToString())
                            {
                                t = MapType.baidusatemap;
                            }
                            // All constructor arguments are parsed before the object is built, so
                            // if the date or any of the three ints fails, the exception goes to
                            // the catch below and Tasksave keeps its earlier value.
                            this.Tasksave = new TaskSave(DateTime.Parse(a[1]), t,
                                int.Parse(a[3]), int.Parse(a[4]), int.Parse(a[5]));
                        }
                        else
                        {
                            // A line with the wrong part count clears Tasksave but does not change
                            // the return value.
                            this.Tasksave = null;
                        }
                    }
                }
                catch (Exception)
                {
                    // The failing line is skipped and parsing continues with the next one; only
                    // the return value records the failure.
                    parsed = false;
                }
            }
            return parsed;
        }
    }
    /// <summary>
    /// 下载任务
    /// </summary>
    public class Task
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string TaskName;

        /// <summary>
        /// 保存位置
        /// </summary>
        public string savePath;

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime;

        /// <summary>
        /// 左边
        /// </summary>
        public double left;

        /// <summary>
        /// 右边
        /// </summary>
        public double right;

        /// <summary>
        /// top边
        /// </summary>
        public double top;

        /// <summary>
        /// 底边
        /// </summary>
        public double bottom;

        /// <summary>
        /// 起始 Zoom
        /// </summary>
        public int zoomMin;

        /// <summary>
        /// 重止zoom
        /// </summary>
        public int zoomMax;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="savePath">保存路径</param>
        /// <param name="TaskName">任务名称</param>
        /// <param name="StartTime">开始时间</param>
        /// <param name="zoomMin">起始等级</param>
        /// <param name="zoomMax">最大等级</param>
        /// <param name="top">上范围</param>
        /// <param name="bottom">下范围</param>
        /// <param name="left">左范围</param>
        /// <param name="right">右范围</param>
        public Task(string savePath, string TaskName, DateTime StartTime, int zoomMin, int zoomMax,
             double top, double bottom, double left, double right)
        {
            // The parameter order differs from the field order: savePath comes before TaskName,
            // and the bounds come as top, bottom, left, right. This matches the column order of
            // ToString and Parse.
            this.savePath = savePath;
            this.TaskName = TaskName;
            this.StartTime = StartTime;
            this.zoomMax = zoomMax;
            this.zoomMin = zoomMin;
            this.top = top;
            this.bottom = bottom;
            this.left = left;
            this.right = right;
        }

        /// <summary>
        /// 转到输出字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Writes the ten-part TaskInfo line in exactly the order Parse passes to this
            // constructor. A comma inside savePath or TaskName would add parts, and Parse would
            // then reject the line for its count.
            string str = "TaskInfo,";
            str += this.savePath + ",";
            str += this.TaskName + ",";
            // DateTime.ToString uses the current culture's general format, which drops fractions
            // of a second, so a StartTime read back can differ from the original by less than a
            // second.
            str += this.StartTime.ToString() + ",";
            str += this.zoomMin.ToString() + ",";
            str += this.zoomMax.ToString() + ",";
            str += this.top.ToString() + ",";
            str += this.bottom.ToString() + ",";
            str += this.left.ToString() + ",";
            str += this.right.ToString() + "\r\n";
            return str;
        }
    }

    /// <summary>
    /// 任务类型
    /// </summary>
    public class TaskType
    {
        /// <summary>
        /// 类型
        /// </summary>
        public List<MapType> mapTypes;
        /// <summary>
        /// 构造一个下载
        /// </summary>
        /// <param name="mapTypes">地图类型</param>
        public TaskType(List<MapType> mapTypes)
        {
            // Keeps a reference to the caller's list rather than a copy, so later changes to that
            // list show up in this object and in its ToString output.
            this.mapTypes = mapTypes;
        }

        /// <summary>
        /// 转到输出字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string str = "TaskType,";
            // Every type is followed by a comma, the last one included, before the line break is
            // added; Parse drops the empty part this leaves.
            foreach (MapType t in mapTypes)
            {
                str += t.ToString() + ",";
            }
            str += "\r\n";
            return str;
        }
    }

    /// <summary>
    /// 下载完成
    /// </summary>
    public class TaskCompleted
    {
        /// <summary>
        /// 下载完成时间
        /// </summary>
        public DateTime CompletedTime;

        /// <summary>
        /// 下载完成地图类型
        /// </summary>
        public List<MapType> mapTypes;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="CompletedTime">完成时间</param>
        /// <param name="mapTypes">地图类型</param>
        public TaskCompleted(DateTime CompletedTime, List<MapType> mapTypes)
        {
            this.CompletedTime = CompletedTime;
            this.mapTypes = mapTypes;
        }

        /// <summary>
        /// 转到输出字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The line ends with the comma after the last type, and no "\r\n" is added here.
            string str = "TaskCompleted,";
            str += CompletedTime.ToString() + ",";
            foreach (MapType t in mapTypes)
            {
                str += t.ToString() + ",";
            }
            return str;
        }
    }

    /// <summary>
    /// 已保存
    /// </summary>
    public class TaskSave
    {
        /// <summary>
        /// 保存时间
        /// </summary>
        public DateTime SaveTime;

        /// <summary>
        /// 地图类型 级别，x,y
        /// </summary>
        public MapType mapType;

        /// <summary>
        /// Zoom
        /// </summary>
        public int zoom;

        /// <summary>
        /// X
        /// </summary>
        public int x;

        /// <summary>
        /// Y
        /// </summary>
        public int y;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="SaveTime">保存时间</param>
        /// <param name="mapType">地图类型</param>
        /// <param name="zoom">Zoom</param>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        public TaskSave(DateTime SaveTime, MapType mapType, int zoom, int x, int y)
        {
            this.SaveTime = SaveTime;
            this.mapType = mapType;
            this.zoom = zoom;
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// 转到输出字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces the six parts that Parse's TaskSave branch checks for; mapType is written
            // as its enum name, which is what Parse compares a[2] against.
            string str = "TaskSave,";
            str += SaveTime.ToString() + ",";
            str += mapType.ToString() + ",";
            str += zoom + ",";
            str += x + ",";
            str += y + "\r\n";
            return str;
        }
    }

    #endregion
}
