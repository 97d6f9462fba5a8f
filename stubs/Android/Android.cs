// Stand-in for the Android platform (Mono.Android: Java.Lang.Object, Java.Util.ArrayList,
// Android.App.Activity) and AndroidX Fragment (FragmentActivity, its fragment manager and
// transactions). Only the members the map-view library calls. The activity is made on the host's
// main thread and keeps that thread's SynchronizationContext: committed fragments attach on a
// later pass of that thread, as on a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Java.Lang
{
    public class Object { }
}

namespace Java.Util
{
    public class ArrayList : Java.Lang.Object, IEnumerable
    {
        private readonly List<object> _items;

        public ArrayList(ICollection items) { _items = items.Cast<object>().ToList(); }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}

namespace Android.App
{
    public class Activity : Java.Lang.Object
    {
        /// <summary>The main thread's context, where fragments attach and map callbacks run.</summary>
        internal SynchronizationContext MainContext { get; }

        public Activity()
        {
            MainContext = SynchronizationContext.Current
                ?? throw new InvalidOperationException("An activity is created on the main thread, which has a SynchronizationContext.");
        }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager { get; }

        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }
    }

    public class FragmentManager
    {
        internal FragmentActivity Activity { get; }

        internal FragmentManager(FragmentActivity activity) { Activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
    }

    public class FragmentTransaction
    {
        private readonly FragmentManager _manager;
        private readonly List<Fragment> _added = new List<Fragment>();

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            _added.Add(fragment);
            return this;
        }

        /// <summary>Asynchronous, as on a device: the fragments attach on a later pass of the main thread.</summary>
        public int Commit()
        {
            FragmentActivity activity = _manager.Activity;
            activity.MainContext.Post(_ => _added.ForEach(fragment => fragment.OnAttach(activity)), null);
            return 0;
        }
    }

    public class Fragment : Java.Lang.Object
    {
        protected FragmentActivity HostActivity { get; private set; }

        internal virtual void OnAttach(FragmentActivity activity) { HostActivity = activity; }
    }
}
