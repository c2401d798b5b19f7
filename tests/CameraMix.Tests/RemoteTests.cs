/*
 * Starts the server window's remote-control service and drives it the way a client would.
 * StartServer picks the protocol and the first address in the window, then invokes the window's
 * start handler by name. Remote runs each service call on a pool thread while the test thread
 * pumps window messages, so calls that the window answers can complete. The TCP test checks the
 * calls against the two videos recorded by the fixture and against the window's history list.
 * Every test stops the service before closing the window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ralralin.Services;
using Xunit;

namespace CameraMix.Tests
{
    /// <summary>
    /// The remote-control service as the server window starts it, driven by a WCF client over TCP on localhost.
    /// </summary>
    public class RemoteTests
    {
        /// <summary>
        /// Invokes a button handler by name, with the window as sender, as a click would.
        /// </summary>
        private static void Click(ServerForm server, string handler)
        {
            FormFixture.Call(server, handler, server, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the service with the protocol chosen in the window, on localhost.
        /// </summary>
        private static ServerForm StartServer(bool tcp)
        {
            ServerForm server = new ServerForm();
            server.Show();
            FormFixture.Field<RadioButton>(server, tcp ? "rbnUseTCP" : "rbnUseNamedPipes").Checked = true;
            FormFixture.Field<ComboBox>(server, "cmbAddresses").SelectedIndex = 0;
            Click(server, "OnStartMagicStudioServer");
            return server;
        }

        /// <summary>
        /// Calls the service from another thread while the window answers its messages.
        /// </summary>
        private static T Remote<T>(ICmxService service, Func<ICmxService, T> call)
        {
            // Result is read only after PumpUntil has seen the task finish, so the test thread
            // never blocks without pumping. The test fails if PumpUntil returns false.
            Task<T> task = Task.Run(() => call(service));
            Assert.True(FormFixture.PumpUntil(() => task.IsCompleted));
            return task.Result;
        }

        [Fact]
        public void ClientDrivesTheOpenTestOverTcp()
        {
            using (FormFixture fixture = new FormFixture())
            {
                fixture.Record();
                ServerForm server = StartServer(true);
                NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                // Both limits are raised to 1,000,000 bytes so that the smaller WCF defaults do
                // not reject the encoded frame returned by GetImage.
                binding.MaxReceivedMessageSize = binding.ReaderQuotas.MaxArrayLength = 1000000;
                // The client expects the started TCP service to listen on port 8000 on localhost.
                ChannelFactory<ICmxService> factory = new ChannelFactory<ICmxService>(binding, "net.tcp://localhost:8000/");
                try
                {
                    ICmxService service = factory.CreateChannel();
                    Remote(service, s => { s.SignalClientId("test"); return true; });
                    Assert.Equal(2, Remote(service, s => s.VideoCount));
                    Assert.True(Remote(service, s => s.Duration) > 0.3);
                    Assert.Equal("heel", Remote(service, s => s.CreateTimeEvent(0.2, "heel")));
                    Assert.Equal(new[] { "heel" }, Remote(service, s => s.GetTimeEventsNames()));
                    Assert.Equal(0.2, Remote(service, s => s.GetTimeEventTime("heel")), 2);
                    // An unknown name gives -1 from GetTimeEventTime and false from
                    // SuppressMeasure.
                    Assert.Equal(-1, Remote(service, s => s.GetTimeEventTime("toe")));
                    Assert.False(Remote(service, s => s.SuppressMeasure("toe")));
                    using (Image image = Image.FromStream(new MemoryStream(Remote(service, s => s.GetImage(1)))))
                        Assert.Equal(640, image.Width);
                    // The id sent by SignalClientId appears in brackets before each logged call.
                    Assert.Contains(FormFixture.Field<ListBox>(server, "cmbHistory").Items.Cast<object>(), item => item.ToString().Contains("[test] CreateTimeEvent heel"));
                }
                finally
                {
                    // Unlike Close, Abort does not throw if the channel has faulted, so the
                    // service is still stopped and the window still closed.
                    factory.Abort();
                    Click(server, "OnStopMagicStudioServer");
                    server.Close();
                }
            }
        }

        [Fact]
        public void NamedPipesChosenStartsTheNamedPipeService()
        {
            using (FormFixture fixture = new FormFixture())
            {
                ServerForm server = StartServer(false);
                ListBox history = FormFixture.Field<ListBox>(server, "cmbHistory");
                Assert.Equal("[Named Pipes Mode] CameraMix Server Started...", history.Items[history.Items.Count - 1].ToString());
                // In named pipe mode the window disables the address list.
                Assert.False(FormFixture.Field<ComboBox>(server, "cmbAddresses").Enabled);
                Click(server, "OnStopMagicStudioServer");
                server.Close();
            }
        }
    }
}
