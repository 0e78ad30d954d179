// Stand-in for AndroidX.Fragment.App (Xamarin.AndroidX.Fragment) and AndroidX.Lifecycle: fragments
// follow their host's lifecycle (OnAttach, OnCreate, OnCreateView, OnViewCreated, OnStart, OnResume
// and back down); transactions run on the main queue (CommitNow at once) and put the fragment's
// view into its container; <fragment> elements of a layout are created while it is inflated.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App
{
    internal enum FragmentState { Initialized = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4 }

    public class Fragment : Java.Lang.Object
    {
        internal FragmentState State;
        internal FragmentManager Manager;
        internal int ContainerId;
        internal int FragmentId;
        private FragmentManager _children;

        public Fragment() { }

        public FragmentActivity Activity => Manager?.Activity as FragmentActivity;
        public Context Context => Manager?.Activity;
        /// <summary>
        /// Resources come from a shared instance even when the fragment is not attached in this
        /// stub, unlike AndroidX, which throws IllegalStateException then.
        /// </summary>
        public Resources Resources => Resources.Instance;
        public View View { get; private set; }
        public string Tag { get; internal set; }
        public bool RetainInstance { get; set; }
        public bool IsAdded => Manager != null && !IsRemoving;
        public bool IsRemoving { get; internal set; }
        public bool IsVisible => IsAdded && View != null && View.Parent != null && View.IsShown;
        public FragmentManager ChildFragmentManager => _children ??= new FragmentManager(Manager?.Activity, this);

        public LayoutInflater LayoutInflater => new LayoutInflater(Manager?.Activity) { FragmentManager = ChildFragmentManager };

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void StartActivity(Intent intent) => Device.StartActivity(Activity, intent, -1, this);
        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(Activity, intent, requestCode, this);
        public void RequestPermissions(string[] permissions, int requestCode) => Device.GrantPermissions(Activity, this, permissions, requestCode);

        /// <summary>Moves this fragment (then its children) up or down to the target state.</summary>
        internal void MoveTo(FragmentState target, ViewGroup container)
        {
            while (State < target)
            {
                switch (State)
                {
                    case FragmentState.Initialized:
                        OnAttach(Manager.Activity);
                        // savedInstanceState is always null in this stub and no state is saved or
                        // restored, unlike AndroidX, which passes the saved Bundle when a fragment
                        // is recreated.
                        OnCreate(null);
                        State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        var inflater = new LayoutInflater(Manager.Activity) { FragmentManager = ChildFragmentManager };
                        var view = OnCreateView(inflater, container, null);
                        View = view;
                        if (view != null)
                        {
                            Device.FragmentViews.Add(view, this);
                            if (container != null && view.Parent == null) container.AddView(view);
                            OnViewCreated(view, null);
                        }
                        OnActivityCreated(null);
                        State = FragmentState.ViewCreated;
                        break;
                    case FragmentState.ViewCreated:
                        OnStart();
                        State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        OnResume();
                        State = FragmentState.Resumed;
                        break;
                }
                _children?.Sync();
            }
            while (State > target)
            {
                _children?.Sync(target);
                switch (State)
                {
                    case FragmentState.Resumed:
                        OnPause();
                        State = FragmentState.Started;
                        break;
                    case FragmentState.Started:
                        OnStop();
                        State = FragmentState.ViewCreated;
                        break;
                    case FragmentState.ViewCreated:
                        OnDestroyView();
                        if (View != null)
                        {
                            View.Parent?.RemoveView(View);
                            Device.FragmentViews.Remove(View);
                        }
                        View = null;
                        State = FragmentState.Created;
                        break;
                    case FragmentState.Created:
                        OnDestroy();
                        OnDetach();
                        State = FragmentState.Initialized;
                        break;
                }
            }
        }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public override void OnStart()
        {
            base.OnStart();
            if (Dialog == null)
            {
                // The dialog is made at start in this stub, so Dialog is still null during
                // OnCreateView and OnViewCreated, unlike AndroidX, where OnCreateDialog runs
                // before OnCreateView.
                Dialog = OnCreateDialog(null);
                if (View != null) Dialog.SetContentView(View);
                Dialog.SetCancelable(Cancelable);
                Dialog.DismissEvent += (s, e) => { if (IsAdded && !IsRemoving) Manager.BeginTransaction().Remove(this).CommitAllowingStateLoss(); };
            }
            Dialog.Show();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            Dialog?.Dismiss();
        }
    }

    public class FragmentActivity : Activity
    {
        public FragmentManager SupportFragmentManager => Fragments ??= new FragmentManager(this, null);

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly Activity _activity;
        internal readonly Fragment Parent;
        internal readonly List<Fragment> Added = new List<Fragment>();

        internal FragmentManager(Activity activity, Fragment parent) { _activity = activity; Parent = parent; }

        /// <summary>The host activity (a child manager's is its parent fragment's, once attached).</summary>
        internal Activity Activity => _activity ?? Parent?.Manager?.Activity;

        internal sealed class Op
        {
            public string Kind;
            public Fragment Fragment;
            public int Container;
        }

        public IList<Fragment> Fragments => Added.ToList();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => ResTable.SameId(f.FragmentId, id)) ?? Added.LastOrDefault(f => ResTable.SameId(f.ContainerId, id));

        /// <summary>The state the host allows its fragments to reach.</summary>
        internal FragmentState HostState
        {
            get
            {
                if (Parent != null) return Parent.IsRemoving ? FragmentState.Initialized : Parent.State;
                switch (Activity?.State)
                {
                    case ActivityState.Created: return FragmentState.ViewCreated;
                    case ActivityState.Started: return FragmentState.Started;
                    case ActivityState.Resumed: return FragmentState.Resumed;
                    default: return FragmentState.Initialized;
                }
            }
        }

        internal void Sync() => Sync(HostState);

        internal void Sync(FragmentState target)
        {
            foreach (var f in Added.ToList())
            {
                f.MoveTo(target, Container(f.ContainerId));
                if (f.View != null && f.View.Parent == null && Container(f.ContainerId) is ViewGroup late) late.AddView(f.View);
            }
        }

        internal ViewGroup Container(int id)
        {
            if (id == 0) return null;
            var root = Parent != null ? Parent.View : Activity?.Content;
            return root?.FindViewById(id) as ViewGroup;
        }

        internal void Add(Fragment f, int containerId, string tag)
        {
            f.Manager = this;
            f.ContainerId = containerId;
            f.Tag = tag ?? f.Tag;
            f.IsRemoving = false;
            if (!Added.Contains(f)) Added.Add(f);
            f.MoveTo(HostState, Container(containerId));
            Device.RequestLayout();
        }

        /// <summary>A &lt;fragment&gt; element of a layout being inflated: created with its view at once.</summary>
        internal View AddFromLayout(Fragment f, int id, string tag, ViewGroup parent)
        {
            f.Manager = this;
            f.FragmentId = id;
            f.Tag = tag;
            Added.Add(f);
            var target = HostState < FragmentState.ViewCreated ? FragmentState.ViewCreated : HostState;
            f.MoveTo(target, null);
            return f.View;
        }

        internal void Remove(Fragment f)
        {
            f.IsRemoving = true;
            f.MoveTo(FragmentState.Initialized, null);
            Added.Remove(f);
            f.Manager = null;
            Device.RequestLayout();
        }

        internal void Execute(List<Op> ops)
        {
            foreach (var op in ops)
            {
                switch (op.Kind)
                {
                    case "replace":
                        foreach (var old in Added.Where(x => x.ContainerId == op.Container && x != op.Fragment).ToList())
                            Remove(old);
                        Add(op.Fragment, op.Container, op.Fragment.Tag);
                        break;
                    case "add":
                        Add(op.Fragment, op.Container, op.Fragment.Tag);
                        break;
                    case "remove":
                        if (Added.Contains(op.Fragment)) Remove(op.Fragment);
                        break;
                }
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager _manager;
        private readonly List<FragmentManager.Op> _ops = new List<FragmentManager.Op>();

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        private FragmentTransaction Op(string kind, Fragment f, int container = 0, string tag = null)
        {
            if (tag != null) f.Tag = tag;
            _ops.Add(new FragmentManager.Op { Kind = kind, Fragment = f, Container = container });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op("add", fragment, containerViewId);
        public FragmentTransaction Add(Fragment fragment, string tag) => Op("add", fragment, 0, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op("replace", fragment, containerViewId);
        public FragmentTransaction Remove(Fragment fragment) => Op("remove", fragment);

        /// <summary>
        /// Always returns 0 and may run more than once or after state is saved in this stub;
        /// AndroidX returns a negative number when nothing was added to the back stack and throws
        /// on a second commit or on a commit after state is saved.
        /// </summary>
        public int Commit() { MainLoop.Post(() => _manager.Execute(_ops)); return 0; }
        public int CommitAllowingStateLoss() => Commit();
        public void CommitNow() => MainLoop.Run(() => _manager.Execute(_ops));
    }
}

namespace AndroidX.Lifecycle
{
    public class ViewModel : Java.Lang.Object
    {
        /// <summary>
        /// Never called in this stub, unlike AndroidX, which calls OnCleared when the owner is
        /// finally destroyed.
        /// </summary>
        protected virtual void OnCleared() { }
    }

    /// <summary>One instance per owner and class, made with the class's parameterless constructor.</summary>
    public class ViewModelProvider : Java.Lang.Object
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, Dictionary<Type, Java.Lang.Object>> Stores =
            new System.Runtime.CompilerServices.ConditionalWeakTable<object, Dictionary<Type, Java.Lang.Object>>();
        private readonly Dictionary<Type, Java.Lang.Object> _store;

        /// <summary>
        /// The store is keyed by the activity object, so a recreated activity gets fresh view
        /// models in this stub, unlike AndroidX, which keeps them across configuration changes.
        /// </summary>
        public ViewModelProvider(AndroidX.Fragment.App.FragmentActivity owner) { _store = Stores.GetOrCreateValue(owner); }

        public Java.Lang.Object Get(Java.Lang.Class modelClass)
        {
            if (!_store.TryGetValue(modelClass.Type, out var vm))
                _store[modelClass.Type] = vm = (Java.Lang.Object)Activator.CreateInstance(modelClass.Type);
            return vm;
        }
    }
}
