/*
 * Tests for the XML attribute helper and for the add, delete and set-attribute calls on a
 * machine's config, run against the agent through Agent.Wait and read back with Agent.Read. Each
 * config test takes a new machine id, so its document starts empty, which is why the failure test
 * can expect a bare config element at the end.
 */
using System.Xml;
using PC.Common;
using Xunit;

namespace PanelTests
{
    public class CommonTests
    {
        /// <summary>
        /// Every call here targets the MalDnsAnalysis function type's document.
        /// </summary>
        const Reserve.FuncAllType Type = Reserve.FuncAllType.MalDnsAnalysis;

        [Fact]
        public void GetAttributeValueReadsOneAndZeroElseTheDefault()
        {
            XmlDocument doc = new XmlDocument();
            // Three values are covered: "1", "0", and "true", which is neither of them.
            doc.LoadXml("<config><on bool=\"1\"/><off bool=\"0\"/><odd bool=\"true\"/></config>");

            Assert.True(XmlDocumentHelper.getAttributeValue(doc, "//on", "bool", false));
            Assert.False(XmlDocumentHelper.getAttributeValue(doc, "//off", "bool", true));
            // "true" is neither "1" nor "0", so the default true comes back instead.
            Assert.True(XmlDocumentHelper.getAttributeValue(doc, "//odd", "bool", true));
            // A missing attribute or a missing node yields the given default.
            Assert.True(XmlDocumentHelper.getAttributeValue(doc, "//on", "other", true));
            Assert.False(XmlDocumentHelper.getAttributeValue(doc, "//missing", "bool", false));
        }

        [Fact]
        public void ConfigChangesAreSeenInTheNextRead()
        {
            string id = Agent.NewMachineId();
            XmlDocumentViewModel vm = XmlDocumentViewModel.CreateInstance(id);

            // An empty path adds at the root; the "@attributes" key becomes attributes, giving
            // node with bool="0" and an empty list child.
            XmlOperateResult added = Agent.Wait<XmlOperateResult>(cb => vm.add_webfilter_config_async(Type, "", "{\"node\":{\"list\":\"\",\"@attributes\":{\"bool\":\"0\"}}}", cb));
            Assert.True(added.Result);
            Assert.True(Agent.Wait<XmlOperateResult>(cb => vm.add_webfilter_config_async(Type, "//node/list", "{\"item\":\"a.com\"}", cb)).Result);
            // set_webfilter_attr answers an ECR, which the asserts use as a bool.
            Assert.True(Agent.Wait<ECR>(cb => vm.set_webfilter_attr_async(Type, "//node", "bool", "1", cb)));

            XmlDocument doc = Agent.Read(id);
            Assert.Equal("a.com", doc.SelectSingleNode("//node/list/item").InnerText);
            Assert.True(XmlDocumentHelper.getAttributeValue(doc, "//node", "bool", false));

            // Delete takes the same path and JSON as the add that made the item.
            Assert.True(Agent.Wait<XmlOperateResult>(cb => vm.del_webfilter_config_async(Type, "//node/list", "{\"item\":\"a.com\"}", cb)).Result);
            Assert.Null(Agent.Read(id).SelectSingleNode("//node/list/item"));
        }

        [Fact]
        public void ConfigChangesThatCannotApplyFailAndChangeNothing()
        {
            string id = Agent.NewMachineId();
            XmlDocumentViewModel vm = XmlDocumentViewModel.CreateInstance(id);

            // //none matches nothing, so the add fails, with a false ECR in Tag and a non-empty
            // Message.
            XmlOperateResult missingParent = Agent.Wait<XmlOperateResult>(cb => vm.add_webfilter_config_async(Type, "//none", "{\"item\":\"a.com\"}", cb));
            Assert.False(missingParent.Result);
            Assert.False((ECR)missingParent.Tag);
            Assert.False(string.IsNullOrEmpty(missingParent.Message));

            // Delete with an empty path fails as well.
            Assert.False(Agent.Wait<XmlOperateResult>(cb => vm.del_webfilter_config_async(Type, "", "{\"item\":\"a.com\"}", cb)).Result);
            Assert.False(Agent.Wait<ECR>(cb => vm.set_webfilter_attr_async(Type, "//none", "bool", "1", cb)));
            // After the three failures the document is still the empty root.
            Assert.Equal("<config />", Agent.Read(id).OuterXml);
        }
    }
}
