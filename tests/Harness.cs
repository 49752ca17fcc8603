using System;
using System.IO;
using System.Linq;
using GTA;
using RespectMoneyPower;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RespectMoneyPower.Tests
{
    /// <summary>
    /// Runs each test in a fresh application domain, so the script's static state starts anew as
    /// in a new game session, with the current directory at the test binaries (the game folder).
    /// </summary>
    public static class Harness
    {
        [Serializable]
        private class Callback
        {
            public Action Body;

            public void Invoke()
            {
                try
                {
                    Body();
                    string error = StandIn.Lines.FirstOrDefault(l => l.StartsWith("error:"));
                    if (error != null)
                    {
                        throw new Exception("a script stopped: " + error);
                    }
                }
                catch (Exception ex)
                {
                    AppDomain.CurrentDomain.SetData("failure", ex.ToString());
                }
            }
        }

        /// <summary>
        /// The body must capture nothing (it crosses into the new domain). Without a kept save the
        /// game is new: the save goes before the domain starts, as the script may load it as soon
        /// as the body is compiled.
        /// </summary>
        public static void Fresh(Action body, bool keepSave = false)
        {
            string save = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts/RespectMoneyPower/saves/savegame.dat");
            if (!keepSave && File.Exists(save))
            {
                File.Delete(save);
            }
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            // Loaded from the test folder itself, so the sound stand-in lies beside NAudio.dll.
            setup.ShadowCopyFiles = "false";
            AppDomain domain = AppDomain.CreateDomain("test", null, setup);
            domain.DoCallBack(new Callback { Body = body }.Invoke);
            string failure = (string)domain.GetData("failure");
            Assert.True(failure == null, failure);
        }

        /// <summary>Starts the script as the host does and runs its first frame.</summary>
        public static Main Start()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            StandIn.Reset();
            // The zones of the shipped data, as the host's zone command names them.
            StandIn.Zone("STRAW", -100, -100, 100, 100);
            StandIn.Zone("CHAMH", -300, -100, -100, 100);
            StandIn.Zone("DAVIS", -100, -300, 100, -100);
            StandIn.Zone("RANCHO", 100, -100, 300, 100);
            StandIn.Zone("KOREAT", -3100, -300, -300, 300);
            StandIn.Zone("EBURO", 300, -300, 3100, 300);
            StandIn.Zone("LMESA", -3100, 300, 3100, 3100);
            StandIn.Zone("MIRR", -3100, -3100, 3100, -300);
            Main main = new Main();
            StandIn.Frames(1);
            return main;
        }

        /// <summary>
        /// Opens the gang choice with the menu key and joins the gang that many rows down (0: The
        /// Families, 1: Ballas, 2: Vagos).
        /// </summary>
        public static void ChooseGang(int row = 0)
        {
            StandIn.Key(System.Windows.Forms.Keys.I);
            StandIn.Frames(1);
            for (int i = 0; i < row; i++)
            {
                Press(Control.FrontendDown);
            }
            Press(Control.FrontendAccept);
            StandIn.Frames(1);
        }

        /// <summary>Runs frames until the condition holds, at most n.</summary>
        public static bool Until(Func<bool> condition, int n = 2000)
        {
            for (int i = 0; i < n && !condition(); i++)
            {
                StandIn.Frames(1);
            }
            return condition();
        }

        /// <summary>Presses a control and runs the frame that reads it.</summary>
        public static void Press(Control control)
        {
            StandIn.Press(control);
            StandIn.Frames(1);
        }

        /// <summary>The lines printed since the given count.</summary>
        public static string Since(int count) => string.Join("\n", StandIn.Lines.Skip(count));
    }
}
