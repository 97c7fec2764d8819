using Xunit;

namespace NationalInstruments.VeriStand.StimulusEditor.Tests
{
    public class StartUpTests
    {
        [Fact]
        public void XamlDataRaisesNameChange()
        {
            XAMLData data = new XAMLData("MainWindow.xaml");
            string changed = null;
            data.PropertyChanged += (s, e) => changed = e.PropertyName;
            data.Name = "StimulusProfileEditorUI.xaml";
            Assert.Equal("Name", changed);
        }
    }
}
