/*
 * Checks that PowerOutletManager, given an action whose settings are parsed from JSON listing
 * "outlet2" under "on", switches outlet 2 on and outlets 1 and 3 off. The fake outlets record the
 * last state they were asked for.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pribevel.Cameras.Actions;
using Xunit;

namespace Pribevel.Tests.Cameras
{
    public class PowerOutletManagerTests
    {
        class Outlet : IOutlet
        {
            /// <summary>
            /// Stays null until Toggle is called, so the assertion tells an outlet switched off
            /// (false) from one never touched (null).
            /// </summary>
            public bool? On;
            public string type => "test";
            public Task<bool> Toggle(bool stateOn) { On = stateOn; return Task.FromResult(true); }
            public Task<int> GetState() => Task.FromResult(On == true ? 1 : 0);
        }

        [Fact]
        public async Task ActionReadFromJsonSwitchesTheListedOutletOnAndTheOthersOff()
        {
            var manager = new PowerOutletManager { Outlet1 = new Outlet(), Outlet2 = new Outlet(), Outlet3 = new Outlet() };
            // With Newtonsoft, the list under "on" stays a JArray inside the object-valued
            // dictionary, which is the form the manager gets when settings are read from JSON.
            var action = new CaptureActionTarget { Settings = JsonConvert.DeserializeObject<Dictionary<string, object>>("{\"on\": [\"outlet2\"]}") };

            await manager.PerformAction(action);

            Assert.Equal(new bool?[] { false, true, false }, new[] { ((Outlet)manager.Outlet1).On, ((Outlet)manager.Outlet2).On, ((Outlet)manager.Outlet3).On });
            Assert.True(manager.Assigned(action));
            // An empty CaptureActionTarget also counts as assigned.
            Assert.True(manager.Assigned(new CaptureActionTarget()));
        }
    }
}
