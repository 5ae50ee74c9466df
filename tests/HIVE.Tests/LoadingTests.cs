using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using HIVE.Properties;
using HIVE.Utilities;
using Xunit;

namespace HIVE.Tests
{
    // Loading the plug-in: its resources and the licence-agreement gate (job 18)
    public class LoadingTests : IClassFixture<LoadingTests.OwnHome>
    {
        // The agreement's files go to a folder of the tests' own, never to the user's: set before EULAStore first reads it
        public sealed class OwnHome : IDisposable
        {
            /// <summary>
            /// A new GUID per run keeps runs from sharing or deleting each other's folders.
            /// </summary>
            internal readonly string _Home = Path.Combine(Path.GetTempPath(), "HIVE.Tests." + Guid.NewGuid().ToString("N"));
            /// <summary>
            /// Kept so Dispose puts the user's value back; a null value removes the variable.
            /// </summary>
            private readonly string _PreviousHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

            public OwnHome() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _Home);

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _PreviousHome);
                if (Directory.Exists(_Home))
                    Directory.Delete(_Home, true);
            }
        }

        private readonly string _Home;

        public LoadingTests(OwnHome home) => _Home = home._Home;

        [Fact]
        public void EveryResourceLoads()
        {
            foreach (PropertyInfo property in typeof(Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(Bitmap) || p.PropertyType == typeof(byte[])))
            {
                object value = property.GetValue(null);
                // Every image must be 24 pixels wide and every byte resource non-empty. The
                // property name identifies a failure.
                Assert.True(value is Bitmap bitmap ? bitmap.Width == 24 : ((byte[])value).Length > 0, property.Name);
            }
        }

        [Fact]
        public void TheLicenceAgreementGatesLoading()
        {
            // Where the acceptance is stored under the tests' own config home.
            string data = Path.Combine(_Home, "HIVE", "SystemPreferences", "Cache", "platform_index.cfg");
            var priority = new HIVEPriority();

            // Nothing accepted: the dialog is shown and declined, so the plug-in does not load
            Assert.Equal(GH_LoadingInstruction.Abort, priority.PriorityLoad());
            // A declined dialog writes no store.
            Assert.False(File.Exists(data));

            // Accepted once and stored: loading proceeds without asking again
            EULAStore.SaveEncryptedAcceptance("Accepted");
            Assert.Equal(GH_LoadingInstruction.Proceed, priority.PriorityLoad());
            // A second call also proceeds, so the stored acceptance is reused each time.
            Assert.Equal(GH_LoadingInstruction.Proceed, priority.PriorityLoad());

            // A tampered store is not an acceptance
            byte[] stored = File.ReadAllBytes(data);
            // Flips every bit of one byte. The store must be at least 21 bytes long, or this
            // throws.
            stored[20] ^= 0xFF;
            File.WriteAllBytes(data, stored);
            Assert.Equal(GH_LoadingInstruction.Abort, priority.PriorityLoad());
        }
    }
}
