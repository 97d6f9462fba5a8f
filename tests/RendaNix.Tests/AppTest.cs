using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using RendaNix.Pages;
using RendaNix.Server;
using RendaNixHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RendaNix.Tests
{
    /* Each test: the backend replacement on a loopback port (the app reaches it as its proxy), and the app started
       on the phone stand-in with empty Properties; the test's finger is the user's. */
    public abstract class AppTest : IDisposable
    {
        protected readonly BackendServer Server = BackendServer.Start();
        protected readonly List<string> Sent = new List<string>();
        readonly string properties = Path.Combine(Path.GetTempPath(), "rendanix-test-" + Guid.NewGuid() + ".json");
        protected Phone Phone;

        protected AppTest()
        {
            ResetStatics();
            Server.Log = Sent.Add;
            HttpClient.DefaultProxy = new WebProxy(Server.ProxyUri);
            Phone = Phone.Start(() => new App(), properties);
        }

        protected void Restart()
        {
            Phone.Stop();
            Phone = Phone.Start(() => new App(), properties);
        }

        protected void LogIn(string user, string password, bool remember = false)
        {
            Phone.Type("userNameRef", user);
            Phone.Type("passwordRef", password);
            if (remember) Phone.Toggle("rememberButtonRef");
            Phone.Tap("signInRef");
        }

        /* The home grid in a sort order (Preferences/Manager, Sort Order), as a list or not. */
        protected void SortHome(string sort, bool list = false)
        {
            Phone.Menu("Preferences/Manager");
            Phone.Tap("SortOrderRef");
            if (list) Phone.Toggle("listViewSwitchRef");
            Phone.Tap("Sort Order");
            Phone.Pick("pickerRef", sort);
        }

        /* No network from now on: the app's requests find no proxy to connect to. */
        protected static void NetworkDown() => HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");

        /* The alert on the screen, answered; null when there is none. */
        protected string Alert()
        {
            string message = Phone.Dialog?.Message;
            if (message != null) Phone.Answer();
            return message;
        }

        protected void Ok(string message)
        {
            Assert.Equal(message, Phone.Dialog.Message);
            Phone.Answer();
        }

        /* The app keeps some choices in statics and the GPS stand-in its position: each test starts as a fresh phone
           would, and leaves them so. */
        static void ResetStatics()
        {
            Settings.isTimeStame24 = false;
            Settings.isListOrGridVisible = false;
            GraphDateSettings.selectedDateValue = "60";
            Search.ListViewEnabled = false;
            RCPreferenceManagerPage.is24 = false;
            Xamarin.Essentials.Geolocation.Position = null;
        }

        public void Dispose()
        {
            Phone.Stop();
            Server.Dispose();
            File.Delete(properties);
            ResetStatics();
        }
    }
}
