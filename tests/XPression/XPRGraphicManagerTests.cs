/*
 * Tests how XPRGraphicManager loads, lists, saves and removes projects, using XML project files
 * that ProjectFile writes to the temp directory and each test deletes in its finally block. The
 * first test takes one project through load, save and removal and checks the saved XML. The second
 * checks which loads return null and how the append flag changes the project list.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sybefen.XPression;
using Xunit;

namespace SuperTicker.Tests.XPression
{
    // The engine is process-wide; each test removes the projects it loads. Graphics and their
    // objects use WPF types, which Mono cannot load, so only the project paths run here.
    public class XPRGraphicManagerTests
    {
        /// <summary>
        /// A random name keeps test files apart; the caller owns the file and must delete it.
        /// </summary>
        static string ProjectFile(string xml)
        {
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xpf");
            File.WriteAllText(file, xml);
            return file;
        }

        [Fact]
        public void LoadProjectListsItAndSaveProjectWritesItsScenes()
        {
            var file = ProjectFile("<project><scene name=\"News (Left)\"><object type=\"Text\" name=\"Headline\" text=\"Hello\" />" +
                "<object type=\"Quad\" name=\"Logo\" /><object type=\"Cube\" name=\"Box\" /></scene><scene name=\"Crawl\" /></project>");
            var saved = Path.GetTempFileName();
            var manager = new XPRGraphicManager();
            try
            {
                Assert.True(manager.Initialize());
                var project = manager.LoadProject(file, true);
                // The project name is the file name with its extension, not the full path.
                Assert.Equal(Path.GetFileName(file), project.Name);
                Assert.Contains(manager.Projects, x => x.Filename == file && x.Name == project.Name);

                Assert.True(manager.SaveProject(project, saved));
                var scenes = XElement.Load(saved).Elements("scene").ToList();
                Assert.Equal(new[] { "News (Left)", "Crawl" }, scenes.Select(x => (string)x.Attribute("name")));
                // Three objects are written but two are expected, so the Cube is left out of the
                // saved scene. Quad has no text attribute, so the string cast yields null and the
                // interpolation leaves a trailing space, giving "Quad Logo ".
                Assert.Equal(new[] { "Text Headline Hello", "Quad Logo " },
                    scenes[0].Elements("object").Select(x => $"{x.Attribute("type").Value} {x.Attribute("name").Value} {(string)x.Attribute("text")}"));

                Assert.True(manager.RemoveProject(project));
                Assert.DoesNotContain(manager.Projects, x => x.Filename == file);
            }
            finally
            {
                File.Delete(file);
                File.Delete(saved);
            }
        }

        [Fact]
        public void LoadProjectFailsOnMissingUnreadableOrHeldFilesAndReplacesWithoutAppend()
        {
            var first = ProjectFile("<project><scene name=\"A\" /></project>");
            var second = ProjectFile("<project />");
            var unreadable = ProjectFile("not a project");
            var manager = new XPRGraphicManager();
            try
            {
                // Missing and unparseable files both give null rather than throwing.
                Assert.Null(manager.LoadProject(first + ".missing", true));
                Assert.Null(manager.LoadProject(unreadable, true));
                Assert.NotNull(manager.LoadProject(first, true));
                // Loading a path that is already listed returns null.
                Assert.Null(manager.LoadProject(first, true));
                // A failed non-append load leaves the current list unchanged, as the next
                // assertion checks.
                Assert.Null(manager.LoadProject(unreadable, false));
                Assert.Contains(manager.Projects, x => x.Filename == first);

                // A successful load without append replaces the whole list, so only the second
                // file remains.
                var project = manager.LoadProject(second, false);
                Assert.Equal(new[] { second }, manager.Projects.Select(x => x.Filename));
                Assert.True(manager.RemoveProject(project));
                // After removal, removing again and saving both report false.
                Assert.False(manager.RemoveProject(project));
                Assert.False(manager.SaveProject(project, Path.GetTempFileName()));
            }
            finally
            {
                File.Delete(first);
                File.Delete(second);
                File.Delete(unreadable);
            }
        }
    }
}
