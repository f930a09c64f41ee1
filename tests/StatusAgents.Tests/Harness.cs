/*
 * Shared plumbing for the StatusAgents tests. Ui owns one background STA thread running a message
 * loop, and every control is created and read on it through Do, Get or Post; Field and Call reach
 * private fields and non-public methods by reflection. Plugin registers its own IPC channel and
 * TransferClass endpoint, records each call it receives and points MonitorComm.ServiceUrl at it.
 * ConsoleHost calls Plugin.Start before building the page so that URL is already set. Data writes
 * policies, computers and beeps through the library's own classes, and IpcCleanup unregisters the
 * IPC channels once the Console collection is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;
using CommonUtils;
using ESECCrmi;
using LandetroAppFramework;
using Remote;
using StatusAgents;
using StatusAgents.Panels;
using StatusComm.StatusMonitorComm;
using Xunit;

namespace StatusAgents.Tests
{
    /// <summary>Every test class shares one process-wide UI thread and IPC link.</summary>
    [CollectionDefinition("Console")]
    public class ConsoleCollection : ICollectionFixture<IpcCleanup>
    {
    }

    /// <summary>Closes the test's IPC ports at the end, which removes their socket files.</summary>
    public sealed class IpcCleanup : IDisposable
    {
        /// <summary>
        /// Unregisters every IpcChannel registered in the process, including the one Plugin's
        /// static constructor registers. xUnit runs this once, after all tests of the Console
        /// collection.
        /// </summary>
        public void Dispose()
        {
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
                if (channel is IpcChannel)
                    ChannelServices.UnregisterChannel(channel);
        }
    }

    /// <summary>One UI thread with a message loop for every test; tests run on it through Do/Get.</summary>
    internal static class Ui
    {
        /// <summary>
        /// A hidden form whose handle exists, so its Invoke and BeginInvoke hand work to the UI
        /// thread.
        /// </summary>
        private static readonly Form loop;

        static Ui()
        {
            Form form = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            // Reading Handle forces the window handle to be created on this thread before ready is
            // set, which Invoke needs. Application.Run with no form then pumps messages on this
            // thread for the rest of the process.
            Thread thread = new Thread(() => { form = new Form(); IntPtr h = form.Handle; ready.Set(); Application.Run(); });
            // Windows Forms controls need an STA thread. As a background thread it does not keep
            // the test process alive once the tests end.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // Waiting makes sure form has been assigned and its handle created before any Do or
            // Get can call Invoke on it.
            ready.WaitOne();
            loop = form;
        }

        /// <summary>
        /// Do and Get block until the delegate has run on the UI thread, and an exception thrown
        /// there is rethrown to the caller. Post only queues the delegate and returns at once.
        /// </summary>
        internal static void Do(System.Action action) { loop.Invoke(action); }
        internal static T Get<T>(Func<T> func) { return (T)loop.Invoke(func); }
        internal static void Post(System.Action action) { loop.BeginInvoke(action); }

        /// <summary>
        /// Polls func on the UI thread every 50 ms until done accepts the value or 15 seconds pass.
        /// It returns the last value either way, so a timeout shows up only when the caller asserts
        /// on the result. done itself runs on the calling thread.
        /// </summary>
        internal static T WaitFor<T>(Func<T> func, Func<T, bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            T value = Get(func);
            while (!done(value) && clock.ElapsedMilliseconds < 15000)
            {
                Thread.Sleep(50);
                value = Get(func);
            }
            return value;
        }

        /// <summary>
        /// Looks the field up on the owner's runtime type. A wrong name makes GetField return null,
        /// and the read then throws NullReferenceException.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Invokes a non-public instance method, such as a protected event raiser, with the given
        /// arguments.
        /// </summary>
        internal static void Call(object owner, string method, params object[] args)
        {
            owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
        }

        /// <summary>Row texts as the list shows them.</summary>
        internal static string[] Row(ListView list, int index)
        {
            // Runs on the UI thread and copies every subitem text, the first being the item's own
            // text.
            return Get(() => list.Items[index].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());
        }
    }

    /// <summary>Plays the status monitor plug-in: its own IPC port, which MonitorComm is pointed at.</summary>
    internal static class Plugin
    {
        /// <summary>
        /// Every TransferAction received, in arrival order. Reads and writes lock on the list
        /// itself because calls arrive on the remoting channel's threads.
        /// </summary>
        internal static readonly List<TransferAction> Received = new List<TransferAction>();

        static Plugin()
        {
            // The port name carries the process id and a fresh GUID, so each run gets its own port
            // name.
            string port = "StatusAgentsTests_" + Process.GetCurrentProcess().Id + "_" + Guid.NewGuid().ToString("N");
            IDictionary properties = new Hashtable();
            properties["name"] = port;
            properties["portName"] = port;
            // The same string serves as the channel name and the port name, and the channel is
            // registered with ensureSecurity false.
            ChannelServices.RegisterChannel(new IpcChannel(properties, null, null), false);
            TransferClass service = new TransferClass();
            service.eventServerCall += action => { lock (Received) Received.Add(action); };
            RemotingServices.Marshal(service, "plugin");
            MonitorComm.ServiceUrl = "ipc://" + port + "/plugin";
        }

        /// <summary>
        /// Calling this runs the static constructor if it has not run yet, which makes sure the
        /// channel exists and ServiceUrl is set.
        /// </summary>
        internal static void Start() { }

        /// <summary>The console's URL from its UIStart.</summary>
        internal static string ConsoleUrl
        {
            // Takes the data of the first UIStart received. First throws InvalidOperationException
            // while none has arrived.
            get { lock (Received) return (string)Received.First(a => a.protocolName == "UIStart").data; }
        }

        /// <summary>What the plug-in does to tell a console: calls the console's TransferClass.</summary>
        internal static void Send(string protocolName)
        {
            // Activator.GetObject only builds a proxy for the console's URL. The remote call
            // happens in CallServer, with just protocolName set on the action.
            TransferClass console = (TransferClass)Activator.GetObject(typeof(TransferClass), ConsoleUrl);
            console.CallServer(new TransferAction { protocolName = protocolName });
        }
    }

    /// <summary>The framework as the console has it; requests for other pages are kept.</summary>
    internal class RecordingFramework : AppFramework
    {
        internal readonly List<object[]> Requests = new List<object[]>();

        /// <summary>
        /// Records the sender, target page, method and argument list, drops the wait flag, and
        /// answers null to every request.
        /// </summary>
        protected override object RequestToOtherPage(string senderId, string pageId, string method, bool wait, object[] list)
        {
            this.Requests.Add(new object[] { senderId, pageId, method, list });
            return null;
        }
    }

    /// <summary>The agents page hosted as stubs/Console hosts it: in a window, selected once shown.</summary>
    internal sealed class ConsoleHost : IDisposable
    {
        internal readonly RecordingFramework Framework = new RecordingFramework();
        internal AgentsStatusPage Page;
        internal AgentsPanel Panel;
        internal VirtualListView List;
        private Form window;

        internal ConsoleHost()
        {
            // Plugin.Start comes first so MonitorComm.ServiceUrl points at the test endpoint
            // before the page exists.
            Plugin.Start();
            Ui.Do(() =>
            {
                this.Page = new AgentsStatusPage();
                this.Page.Dock = DockStyle.Fill;
                // The page is registered under "idMonitorAgents", then placed in a 900 by 400
                // window, shown, and only then selected with OnSelect.
                this.Framework.AddPage("idMonitorAgents", this.Page);
                this.window = new Form();
                this.window.ClientSize = new System.Drawing.Size(900, 400);
                this.window.Controls.Add(this.Page);
                this.window.Show();
                this.Page.OnSelect();
                this.Panel = Ui.Field<AgentsPanel>(this.Page, "agentsStatusPanel");
                this.List = Ui.Field<VirtualListView>(this.Panel, "lvAgents");
            });
        }

        internal int WaitForRows(int count)
        {
            // Polls the virtual list size until it equals count or the 15-second limit in WaitFor
            // runs out. It returns the size last seen for the caller to compare.
            return Ui.WaitFor(() => this.List.VirtualListSize, n => n == count);
        }

        internal string[] Row(int index) { return Ui.Row(this.List, index); }

        public void Dispose()
        {
            Ui.Do(() => this.window.Dispose());
        }
    }

    /// <summary>Test data written through the library's own classes, after TestData.Fresh().</summary>
    internal static class Data
    {
        internal static string AddPolicy(string name, string user, string password)
        {
            Policies policies = new Policies();
            policies.Begin();
            policies.AddPolicy(name);
            policies.Commit();
            // The guid is looked up by name through a fresh Policies instance after the commit.
            string guid = new Policies().PolicyNameExists(name);
            if (user == null)
                return guid; // a new policy's bare <LogonCredentials />
            // The policy's LogonCredentials node has inheritance switched off and is given the
            // user and password, then saved.
            PolicySettings settings = new PolicySettings(guid);
            settings.SelectNode("LogonCredentials");
            settings.SetNodeProperty("inherit", "0");
            settings.SetNodeProperty("userName", user);
            settings.SetNodeProperty("password", password);
            settings.Save();
            return guid;
        }

        internal static string AddComputer(string name, string policyGuid, bool pending, int deploymentType = 0)
        {
            Computer computer = new Computer();
            // Each computer gets a fresh GUID, which is returned so tests can refer to it or
            // remove it.
            computer.ComputerGuid = Guid.NewGuid().ToString();
            computer.ComputerName = name;
            computer.PolicyGuid = policyGuid;
            computer.PendingDeployment = pending;
            computer.DeploymentType = deploymentType;
            Computers computers = new Computers();
            computers.Begin();
            computers.AddComputer(computer);
            computers.Commit();
            return computer.ComputerGuid;
        }

        internal static void RemoveComputer(string guid)
        {
            Computers computers = new Computers();
            computers.Begin();
            computers.RemoveComputer(guid);
            computers.Commit();
        }

        internal static void Beep(string computerGuid, DateTime at)
        {
            Beeping beeping = new Beeping();
            beeping.Begin();
            // The time is stored as an OLE Automation date written with the invariant culture, so
            // the decimal separator is always a dot. For example, 1900-01-01 at noon is day 2.5
            // and is written "2.5".
            beeping.SetBeep(computerGuid, at.ToOADate().ToString(CultureInfo.InvariantCulture));
            beeping.Commit();
        }
    }
}
