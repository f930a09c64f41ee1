/*
 * Walks the stores for shadowed files, the query builder, query filters, the status monitor, help
 * topics, module strings, branding and access codes. Most tests lay hand-written XML into a
 * store's file with Lay, then step through it with the cursor methods. Each MoveFirst or MoveNext
 * returns false when nothing further exists, and a child cursor works only under the current
 * parent. QueryFilter and StatusMonitor changes are saved and checked through a new instance.
 * Missing files and unknown keys read as empty strings.
 */
using Security.Tests;
using Xunit;

namespace ESECCrmi.Tests
{
    public class TextsTests
    {
        [Fact]
        public void C18_ShadowedFilesAndTheirAccessesAreWalked()
        {
            TestData.Fresh();
            // Before this file is laid down, a new Shadowing has no first file.
            Assert.False(new Shadowing().MoveFirstFile());
            Lay.File(Config.ShadowingXml, "<ESECConfiguration Version=\"4.0\"><ShadowedFiles>" +
                "<File shadowedName=\"s1.dat\" originalName=\"a.doc\"><Access user=\"bob\">read</Access><Access user=\"ann\" /></File>" +
                "<File shadowedName=\"s2.dat\" /></ShadowedFiles></ESECConfiguration>");

            Shadowing shadowing = new Shadowing();
            Assert.True(shadowing.MoveFirstFile());
            Assert.Equal("a.doc", shadowing.GetFileProperty("originalName"));
            Assert.True(shadowing.MoveFirstAccess());
            Assert.Equal("bob", shadowing.GetAccessProperty("user"));
            // An empty property name reads the Access element's own text rather than an attribute.
            Assert.Equal("read", shadowing.GetAccessProperty(""));
            Assert.True(shadowing.MoveNextAccess());
            Assert.False(shadowing.MoveNextAccess());
            Assert.True(shadowing.MoveNextFile());
            // s2.dat has no Access children, so moving to its first access fails.
            Assert.False(shadowing.MoveFirstAccess());
            Assert.False(shadowing.MoveToFile("none.dat"));
            Assert.True(shadowing.MoveToFile("s1.dat"));
            Assert.Equal("", shadowing.GetFileProperty("missing"));
        }

        [Fact]
        public void C19_QueryBuilderIsWalkedAndQueryFiltersAreSaved()
        {
            TestData.Fresh();
            // Computer has one operator with two values and User has none. That shape drives the
            // true and false results that follow.
            Lay.File(Config.QueryBuilderXml, "<QueryBuilder><Field name=\"Computer\"><Operator name=\"is\">" +
                "<Value name=\"PC1\" /><Value name=\"PC2\" /></Operator></Field><Field name=\"User\" /></QueryBuilder>");
            QueryBuilder builder = new QueryBuilder();
            Assert.True(builder.MoveFirstField());
            Assert.Equal("Computer", builder.GetFieldProperty("name"));
            Assert.True(builder.MoveFirstOperator());
            Assert.Equal("is", builder.GetOperatorProperty("name"));
            Assert.True(builder.MoveFirstValue());
            Assert.True(builder.MoveNextValue());
            Assert.Equal("PC2", builder.GetValueProperty("name"));
            Assert.False(builder.MoveNextValue());
            Assert.True(builder.MoveNextField());
            Assert.False(builder.MoveFirstOperator());
            Assert.False(builder.MoveNextField());

            QueryFilter filter = new QueryFilter();
            Assert.False(filter.MoveFirstQuery());
            // AddQuery and AddLine make the new query and line current, so the Set calls right
            // after them apply to those.
            Assert.True(filter.AddQuery("q1"));
            Assert.True(filter.SetQueryProperty("name", "Blocked devices"));
            Assert.True(filter.AddLine("1"));
            Assert.True(filter.SetLineProperty("field", "Computer"));
            Assert.True(filter.Save());

            QueryFilter read = new QueryFilter();
            Assert.True(read.MoveToQuery("q1"));
            Assert.Equal("Blocked devices", read.GetQueryProperty("name"));
            Assert.True(read.MoveFirstLine());
            Assert.Equal("Computer", read.GetLineProperty("field"));
            // Removing the only line leaves none to move to; removing the only query does the same
            // for queries.
            Assert.True(read.RemoveLine("1"));
            Assert.False(read.MoveFirstLine());
            Assert.True(read.RemoveQuery("q1"));
            Assert.False(read.MoveFirstQuery());
        }

        [Fact]
        public void QueryFiltersRefuseDuplicatesAndUnknowns()
        {
            TestData.Fresh();
            Assert.False(new QueryBuilder().MoveFirstField());
            QueryFilter filter = new QueryFilter();
            Assert.True(filter.AddQuery("q1"));
            // A duplicate query id or line id is refused, as are removals of unknown ids.
            Assert.False(filter.AddQuery("q1"));
            Assert.True(filter.AddLine("1"));
            Assert.False(filter.AddLine("1"));
            Assert.False(filter.RemoveLine("2"));
            Assert.False(filter.RemoveQuery("q2"));
            Assert.False(filter.MoveToQuery("q2"));
        }

        [Fact]
        public void C20_StatusMonitorLayoutIsWalkedAndSaved()
        {
            TestData.Fresh();
            StatusMonitor monitor = new StatusMonitor();
            // This test writes nothing for this page, so it comes from the starting data: one
            // column, column1, holding the single panel agentsStatusPanel.
            Assert.True(monitor.SelectPage("idMonitorAgents"));
            Assert.True(monitor.MoveFirstColumn());
            Assert.Equal("column1", monitor.GetColumnProperty("id"));
            Assert.True(monitor.MoveFirstPanel());
            Assert.Equal("agentsStatusPanel", monitor.GetPanelProperty("id"));
            Assert.False(monitor.MoveNextPanel());
            Assert.False(monitor.MoveNextColumn());
            Assert.True(monitor.MoveToColumn("column1"));
            Assert.True(monitor.MoveToPanel("agentsStatusPanel"));
            monitor.SetPanelProperty("height", "200");
            Assert.True(monitor.Save());

            StatusMonitor read = new StatusMonitor();
            Assert.False(read.SelectPage("idNoSuchPage"));
            // After SelectPage fails, ColumnCount reads 0.
            Assert.Equal(0, read.ColumnCount());
            Assert.True(read.SelectPage("idMonitorAgents"));
            Assert.False(read.MoveToColumn("column9"));
            Assert.True(read.MoveToColumn("column1"));
            Assert.False(read.MoveToPanel("otherPanel"));
            Assert.True(read.MoveToPanel("agentsStatusPanel"));
            Assert.Equal("200", read.GetPanelProperty("height"));
        }

        [Fact]
        public void C21_HelpTopicsModuleStringsBrandingAndAccessCodesAreRead()
        {
            TestData.Fresh();
            Lay.File(Config.HelpTopicsXml, "<HelpTopics><Agents>agents.htm</Agents></HelpTopics>");
            Lay.File(Config.ModuleStringsXml, "<modulestrings><module id=\"Status\">" +
                "<string id=\"online\">{0} is online since {1}</string></module></modulestrings>");
            Lay.File(Config.BrandingXml, "<brandingstrings><ProductName>Device Control</ProductName></brandingstrings>");
            Lay.File(Config.AccessCodesXml, "<ESECConfiguration><AccessCodes><AccessCode id=\"0\" description=\"Read\" /></AccessCodes></ESECConfiguration>");

            Assert.Equal("agents.htm", new HelpTopics().GetText("Agents"));
            ModuleStrings strings = new ModuleStrings();
            strings.SetModule("Status");
            // The two arguments fill {0} and {1} in order. With fewer arguments than the string
            // needs, an empty string comes back instead of an exception.
            Assert.Equal("PC1 is online since 10:00", strings.GetFormatedString("online", "PC1", "10:00"));
            Assert.Equal("", strings.GetFormatedString("online", "PC1"));
            Assert.Equal("Device Control", new Branding().GetProperty("ProductName"));
            Assert.Equal("Read", new AccessCodes().GetAccessCodeDescription("0"));
        }

        [Fact]
        public void MissingTextsReadAsEmpty()
        {
            TestData.Fresh();
            Assert.Equal("", new HelpTopics().GetText("Agents"));
            ModuleStrings strings = new ModuleStrings();
            // GetString reads empty before any module is set, and still reads empty after
            // selecting a module absent from the file.
            Assert.Equal("", strings.GetString("online"));
            strings.SetModule("Status");
            Assert.Equal("", strings.GetString("online"));
            Assert.Equal("", new Branding().GetProperty("ProductName"));
            Assert.Equal("", new AccessCodes().GetAccessCodeDescription("0"));
        }
    }
}
