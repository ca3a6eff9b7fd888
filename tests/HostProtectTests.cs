/*
 * Tests for the host-protection panel view model, which loads and writes the MalDnsAnalysis config
 * through the agent, and for the domain-name dialog view model. Open builds the panel, runs its
 * loaded command and pumps the dispatcher until the mask clears, so it returns only after the load
 * answer has arrived. Tests seed or check the config directly through XmlDocumentViewModel and
 * Agent.Read, and compare it with the panel's Power switch and its white and black domain lists.
 */
using System.IO;
using System.Linq;
using System.Xml;
using DormeDor.Web.HostProtect;
using PC.Common;
using Xunit;

namespace PanelTests
{
    public class HostProtectTests
    {
        const Reserve.FuncAllType Type = Reserve.FuncAllType.MalDnsAnalysis;

        static MainViewModel Open(string id)
        {
            // The panel shows its mask while loading; waiting for it to clear is how the test
            // knows the load has finished.
            MainViewModel vm = (MainViewModel)DialogViewModel.CreateViewModel(id, typeof(MainViewModel));
            vm.ViewModel_LoadedCommand.Execute(null);
            Agent.RunDispatcherUntil(() => !vm.ShowMask);
            return vm;
        }

        [Fact]
        public void OpenCreatesTheSwitchOffThenReadsTheSwitchAndLists()
        {
            string id = Agent.NewMachineId();
            MainViewModel first = Open(id);
            // On a new machine, loading creates host_protect_on with bool "0", so Power starts
            // false.
            Assert.False(first.Power);
            XmlDocument doc = Agent.Read(id);
            Assert.Equal("0", ((XmlElement)doc.SelectSingleNode("//host_protect_on")).GetAttribute("bool"));

            XmlDocumentViewModel xml = XmlDocumentViewModel.CreateInstance(id);
            Agent.Wait<ECR>(cb => xml.set_webfilter_attr_async(Type, "//host_protect_on", "bool", "1", cb));
            Agent.Wait<XmlOperateResult>(cb => xml.add_webfilter_config_async(Type, "//host_protect_on/host_protect_white", "{\"item\":\"w.com\"}", cb));
            Agent.Wait<XmlOperateResult>(cb => xml.add_webfilter_config_async(Type, "//host_protect_on/host_protect_black", "{\"item\":\"b.com\"}", cb));

            MainViewModel reopened = Open(id);
            // The lists can fill after the mask clears, so the test waits for the black entry
            // before asserting.
            Agent.RunDispatcherUntil(() => reopened.BlackDomains.Count == 1);
            Assert.True(reopened.Power);
            Assert.Equal(new[] { "w.com" }, reopened.WhiteDomains.ToArray());
            Assert.Equal("b.com", reopened.BlackDomains[0]);
        }

        [Fact]
        public void SwitchWritesTheAttributeAndLogs()
        {
            string id = Agent.NewMachineId();
            MainViewModel vm = Open(id);

            // Power is set before the command runs; the command then writes the attribute while
            // the mask is shown.
            vm.Power = true;
            vm.PowerCommand.Execute(null);
            Agent.RunDispatcherUntil(() => !vm.ShowMask);

            Assert.True(XmlDocumentHelper.getAttributeValue(Agent.Read(id), "//host_protect_on", "bool", false));
            // The log is read from the test's base directory.
            string log = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "cloudcenter.log"));
            // Expected line: machine id, call name and message, separated by tabs.
            Assert.Contains(id + "\tDataTransfer.call_set_webfilter_attr_async\t开启域名恶意解析防护开关", log);
        }

        [Fact]
        public void DeleteRemovesTheDomainFromTheAgentAndTheList()
        {
            string id = Agent.NewMachineId();
            XmlDocumentViewModel xml = XmlDocumentViewModel.CreateInstance(id);
            // This first Open creates the switch node, so the add below finds its
            // host_protect_white parent.
            Open(id);
            Agent.Wait<XmlOperateResult>(cb => xml.add_webfilter_config_async(Type, "//host_protect_on/host_protect_white", "{\"item\":\"w.com\"}", cb));
            MainViewModel vm = Open(id);
            Agent.RunDispatcherUntil(() => vm.WhiteDomains.Count == 1);

            // The command parameter is the domain to remove.
            vm.DelWhiteCommand.Execute("w.com");
            Agent.RunDispatcherUntil(() => vm.WhiteDomains.Count == 0);
            Assert.Null(Agent.Read(id).SelectSingleNode("//host_protect_white/item"));
        }

        [Fact]
        public void DomainDialogSavesOnlyNonBlankTextAndClosingCancels()
        {
            JDomainNameViewModel vm = new JDomainNameViewModel();
            Assert.Equal("新增域名", vm.DlgTitle);
            vm.ADName = "  ";
            // Whitespace-only text cannot be saved.
            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.ADName = "a.com";
            Assert.True(vm.SaveCommand.CanExecute(null));
            vm.SaveCommand.Execute(null);
            Assert.True(vm.DialogResult);

            JDomainNameViewModel closed = new JDomainNameViewModel();
            // Closing the dialog leaves DialogResult false.
            closed.ClosedCommand.Execute(null);
            Assert.False(closed.DialogResult);
        }
    }
}
