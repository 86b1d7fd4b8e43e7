/*
 * Checks how FileTask reads a download task log. One test writes a log from the ToString of the
 * four record types and reads it back with ReadConfig. Further tests call Parse on hand-written
 * lines to pin down failures. A TaskInfo line that is short, or a TaskType line with no types,
 * clears that record and stops the parse. A short TaskCompleted or TaskSave line is cleared, but
 * the lines after it are still read. Unknown type names are skipped in a type list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MapLib.Files;
using MapLib.Sky.Tools;
using Xunit;

namespace MapLib.Tests
{
    public class FileTaskTests
    {
        private static readonly DateTime When = new DateTime(2026, 12, 13, 10, 20, 30);

        [Fact]
        public void TaskLogWrittenByToStringIsReadBackByReadConfig()
        {
            using (TestFolders dirs = new TestFolders())
            {
                // A line break is added by hand only between TaskCompleted and TaskSave. The other
                // records are joined exactly as their ToString gives them.
                string log = new Task(dirs.Root, "Beijing", When, 5, 7, 40.25, 39.5, 116.125, 116.75).ToString()
                    + new TaskType(new List<MapType> { MapType.roadmap, MapType.satellite }).ToString()
                    + new TaskCompleted(When, new List<MapType> { MapType.roadmap }).ToString() + "\r\n"
                    + new TaskSave(When, MapType.satellite, 6, 52, 24).ToString();
                string file = dirs.PathOf("Beijing.dat");
                File.WriteAllText(file, log);

                FileTask task = new FileTask(file);
                Assert.True(task.ReadConfig(file));

                Assert.Equal(dirs.Root, task.Taskinfo.savePath);
                Assert.Equal("Beijing", task.Taskinfo.TaskName);
                Assert.Equal(When, task.Taskinfo.StartTime);
                Assert.Equal(5, task.Taskinfo.zoomMin);
                Assert.Equal(7, task.Taskinfo.zoomMax);
                // The constructor's last four arguments come back as top, bottom, left and right,
                // in that order. They are binary fractions, so exact double equality holds.
                Assert.Equal(40.25, task.Taskinfo.top);
                Assert.Equal(39.5, task.Taskinfo.bottom);
                Assert.Equal(116.125, task.Taskinfo.left);
                Assert.Equal(116.75, task.Taskinfo.right);
                Assert.Equal(new List<MapType> { MapType.roadmap, MapType.satellite }, task.Tasktype.mapTypes);
                Assert.Equal(new List<MapType> { MapType.roadmap }, task.Taskcompleted.mapTypes);
                Assert.Equal(When, task.Taskcompleted.CompletedTime);
                Assert.Equal(MapType.satellite, task.Tasksave.mapType);
                Assert.Equal(new[] { 6, 52, 24 }, new[] { task.Tasksave.zoom, task.Tasksave.x, task.Tasksave.y });
            }
        }

        [Fact]
        public void MissingFileGivesFalseAndLeavesFieldsEmpty()
        {
            FileTask task = new FileTask(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat"));
            // ReadConfig is given a different random path from the constructor, so neither file
            // exists.
            Assert.False(task.ReadConfig(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat")));
            Assert.Null(task.Taskinfo);
            Assert.Null(task.Tasktype);
        }

        [Fact]
        public void TaskInfoWithoutTenFieldsClearsItAndStopsParsing()
        {
            FileTask task = new FileTask("no such file");
            // This TaskInfo line has nine comma fields, one short of ten. Parse returns false, and
            // the TaskType line after it is never read, so Tasktype stays null.
            Assert.False(task.Parse("TaskInfo,a,b," + When + ",5,6,1,2,3\r\nTaskType,roadmap,\r\n"));
            Assert.Null(task.Taskinfo);
            Assert.Null(task.Tasktype);
        }

        [Fact]
        public void TaskTypeWithoutTypesStopsParsingAndUnknownTypesAreSkipped()
        {
            FileTask task = new FileTask("no such file");
            // The trailing comma leaves an empty last field. "bogus" is dropped, while the
            // repeated roadmap is kept in its place.
            task.Parse("TaskType,roadmap,bogus,terrain,roadmap,\r\n");
            Assert.Equal(new List<MapType> { MapType.roadmap, MapType.terrain, MapType.roadmap }, task.Tasktype.mapTypes);

            // The Tasktype set by the previous Parse is now null. TaskSave, which follows the bare
            // "TaskType", is not read.
            task.Parse("TaskType\r\nTaskSave," + When + ",terrain,5,1,2\r\n");
            Assert.Null(task.Tasktype);
            Assert.Null(task.Tasksave);
        }

        [Fact]
        public void ShortCompletedAndSaveLinesAreClearedWhileParsingGoesOn()
        {
            FileTask task = new FileTask("no such file");
            task.Parse("TaskCompleted," + When + ",roadmap,\r\nTaskSave," + When + ",bogus,5,1,2\r\n");
            Assert.NotNull(task.Taskcompleted);
            // An unknown type on a save line falls back to roadmap.
            Assert.Equal(MapType.roadmap, task.Tasksave.mapType);

            // TaskCompleted without a type and TaskSave with one field too few both become null,
            // yet the TaskType line after them is still parsed.
            task.Parse("TaskCompleted," + When + "\r\nTaskSave," + When + ",terrain,5,1\r\nTaskType,baidumap,\r\n");
            Assert.Null(task.Taskcompleted);
            Assert.Null(task.Tasksave);
            Assert.Equal(new List<MapType> { MapType.baidumap }, task.Tasktype.mapTypes);
        }
    }
}
