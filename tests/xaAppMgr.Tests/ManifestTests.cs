/*
 * Loads small manifests in memory through Manifest and checks how each section is read. Ids and
 * types are upper-cased, missing optional children read as "", and entries without an id are
 * dropped. The last test checks how add-on module requirements turn into their stored strings and
 * back. Read wraps each test's body in an xaapp root.
 */
using System.Collections.Generic;
using System.Xml;
using Xunit;

namespace Sage.XA
{
    /// <summary>
    /// The sections of manifest.xml, read in-process through Manifest.
    /// </summary>
    public class ManifestTests
    {
        /// <summary>
        /// Supplies a fixed uniqid and version, so each test varies only the section under test.
        /// </summary>
        static Manifest Read(string body)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<xaapp><uniqid>A</uniqid><version>1.0.0.0</version>" + body + "</xaapp>");
            return new Manifest(doc);
        }

        [Fact]
        public void GrpSectionReadsMenusProgramsAndItemsAndDropsEmptyEntries()
        {
            // Mixes MENU, program and ITEM casing; the other element is ignored and the menu with
            // an empty menuid is dropped, so five children give three entries.
            List<Grp> grps = Read(@"<grp>
                <MENU><menuid>m1</menuid><desc><ENG>Menu</ENG><fra>Menu F</fra></desc></MENU>
                <program><file>a.exe</file><progtype>exe</progtype><parentid>m1</parentid>
                    <hide><rotoid>ap1</rotoid><rotoid>ap2</rotoid></hide><rsc><rscid>r1</rscid></rsc><desc><ENG>Prog</ENG></desc></program>
                <ITEM><objectid>oe1</objectid><desc><ENG>Item</ENG></desc></ITEM>
                <MENU><menuid></menuid><desc><ENG>Empty</ENG></desc></MENU>
                <other/></grp>").getGRPSection();

            Assert.Equal(3, grps.Count);
            Assert.Equal(Grp.SECTION_MENU, grps[0].Section);
            Assert.Equal("M1", grps[0].MenuId);
            Assert.Equal("", grps[0].ParentAccpacId);
            // The description is stored under fra but found as FRA.
            Assert.Equal("Menu F", grps[0].Descriptions.GetDescription("FRA"));

            Grp program = grps[1];
            Assert.Equal(Grp.SECTION_PROGRAM, program.Section);
            Assert.Equal("a.exe", program.File);
            // Progtype and parentid come back upper-cased; command and icon are absent, so they
            // read as "".
            Assert.Equal("EXE", program.ProgramType);
            Assert.Equal("M1", program.ParentId);
            Assert.Equal("", program.Command);
            Assert.Equal("", program.Icon);
            Assert.Equal(new[] { "AP1", "AP2" }, program.Hide);
            Assert.Equal(new[] { "R1" }, program.SecRsc);

            Grp item = grps[2];
            Assert.Equal(Grp.SECTION_ITEM, item.Section);
            Assert.Equal("OE1", item.ObjId);
            Assert.Equal("", item.ParentId);
            // Hide and SecRsc are null when the element is absent and lists when it is present.
            Assert.Null(item.Hide);
            Assert.Null(item.SecRsc);
            Assert.Equal("Item", item.Descriptions.GetDescription("ENG"));
        }

        [Fact]
        public void RotoSectionReadsViewsAndSubclassViews()
        {
            // The type is written as view and as VIEW, and issubclass as True.
            List<Roto> rotos = Read(@"<roto>
                <object><rotoid>op1</rotoid><type>view</type><objectname>op.dll</objectname></object>
                <object><rotoid>op2</rotoid><type>VIEW</type><objectname>sub.dll</objectname><issubclass>True</issubclass><subclassviewid>oe0500</subclassviewid></object>
                </roto>").getROTOSection();

            Assert.Equal(2, rotos.Count);
            Assert.Equal("OP1", rotos[0].RotoID);
            Assert.Equal(Roto.TYPE_VIEW, rotos[0].Type);
            Assert.False(rotos[0].IsSubClass);
            // Without a subclassviewid element the field reads as "".
            Assert.Equal("", rotos[0].SubClassViewID);
            Assert.True(rotos[1].IsSubClass);
            Assert.Equal("OE0500", rotos[1].SubClassViewID);
            Assert.Equal("SUB.DLL", rotos[1].ObjName);
        }

        [Fact]
        public void SecRscSectionReadsResourcesAndDropsThoseWithoutId()
        {
            // An id of one space is dropped as well as a missing one, because IsEmpty trims before
            // testing the length; three resources give one.
            List<SecRsc> rscs = Read(@"<secrsc>
                <rsc><rscid>opview</rscid><desc><ENG>View orders</ENG><FRA>Voir</FRA></desc></rsc>
                <rsc><rscid> </rscid><desc><ENG>Blank</ENG></desc></rsc>
                <rsc><desc><ENG>None</ENG></desc></rsc>
                </secrsc>").getRSCSection();

            SecRsc rsc = Assert.Single(rscs);
            Assert.Equal("OPVIEW", rsc.RscId);
            Assert.Equal(2, rsc.Descs.DescList.Count);
            Assert.Equal("Voir", rsc.Descs.GetDescription("FRA"));
        }

        [Fact]
        public void AddonModulesRoundTripThroughTheirStoredForm()
        {
            List<AppRequirement> addOn = Read(@"<addon>
                <module match=""exact"">ap</module><module match=""exactorabove"">cs61a</module>
                <module match=""exactorbelow"">oe</module><module match=""unknown"">ar</module></addon>").AddOn;

            string[] stored = addOn.ConvertAll(a => a.ToString()).ToArray();
            // The stored form is MODULE:n: exact gives 0, exactorabove 1 and exactorbelow 2, and
            // the unknown match gives 0.
            Assert.Equal(new[] { "AP:0", "CS61A:1", "OE:2", "AR:0" }, stored);
            AppRequirement back = AppRequirement.FromString(stored[1]);
            Assert.Equal("CS61A", back.Module);
            Assert.Equal(AppRequirement.MatchType.ExactOrAbove, back.Type);
            Assert.True(back.modulePartOfSM);
            // A string without the colon part yields null.
            Assert.Null(AppRequirement.FromString("AP"));
        }
    }
}
