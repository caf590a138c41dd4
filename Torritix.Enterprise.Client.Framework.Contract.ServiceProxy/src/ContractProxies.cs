/*
 * Wraps each contract interface in a sealed proxy that forwards calls to the wrapped callee and
 * brackets each call with the base class hooks. Each method first looks up the MethodInfo for the
 * interface member it stands for, then keeps it in a static field of its own proxy class. It
 * passes that MethodInfo to BeforeMethod and calls the callee. It then hands the object
 * BeforeMethod returned to AfterMethod in a finally block. Return values and exceptions from the
 * callee reach the caller unchanged, after AfterMethod has run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;

namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    // Auto-generated class
    internal sealed class ClientAnnunciatorProxy : Proxy<IClientAnnunciator>, IClientAnnunciator, IContract
    {
        /// <summary>
        /// Each field is static, so one cached MethodInfo serves every instance of this proxy
        /// class. It starts null and is filled by the first call to its method.
        /// </summary>
        private static MethodInfo _RegisterClient23671406;
        private static MethodInfo _UnregisterClient57411852;
        private static MethodInfo _ListenersExist2670814;
        private static MethodInfo _SendMessage50584397;
        /// <summary>
        /// Static fields belong to the class that declares them. A field of this same name in
        /// another proxy below is a separate cache, looked up against that proxy's own interface
        /// type.
        /// </summary>
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        // constructor
        public ClientAnnunciatorProxy( Type callerContractType, IClientAnnunciator calleeContract, Action<Type> activateCallee ) : base( callerContractType, calleeContract, activateCallee )
        {
        }

        // IClientAnnunciator
        public ConnectionContext RegisterClient( ClientDescriptor descriptor )
        {
            // On the first RegisterClient call the field is null, so GetMethodInfo runs; later
            // calls find it set and skip the lookup. The test and the store are not locked. Calls
            // that arrive together before the first store may each do the lookup, and the field
            // keeps whichever value is written last.
            if( _RegisterClient23671406 == null )
            {
                // The Type array lists the parameter types in declaration order. Here that is one
                // ClientDescriptor, which describes the RegisterClient that takes exactly that
                // parameter.
                _RegisterClient23671406 = GetMethodInfo(typeof(IClientAnnunciator),"RegisterClient",new Type[]{typeof(ClientDescriptor)});
            }
            // BeforeMethod sits outside the try. If it throws, the callee is never called and
            // AfterMethod does not run, so AfterMethod only pairs with a BeforeMethod call that
            // returned.
            object routingInfo = BeforeMethod(_RegisterClient23671406);
            try
            {
                // The callee's return value is computed first, then the finally block runs
                // AfterMethod, and only then does the value reach the caller. An exception from
                // the callee likewise propagates only after AfterMethod has run.
                return CalleeContract.RegisterClient(descriptor);
            }
            finally
            {
                // The proxy never reads routingInfo. It only carries the object BeforeMethod
                // produced for this call back to AfterMethod.
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// Uses the same bracketing as RegisterClient with its own cached MethodInfo, and passes
        /// back the callee's bool as is.
        /// </summary>
        public bool UnregisterClient( ClientDescriptor descriptor )
        {
            if( _UnregisterClient57411852 == null )
            {
                // RegisterClient and UnregisterClient both take a single ClientDescriptor. The
                // member name is the only thing that tells their lookups apart, since the
                // parameter arrays are identical.
                _UnregisterClient57411852 = GetMethodInfo(typeof(IClientAnnunciator),"UnregisterClient",new Type[]{typeof(ClientDescriptor)});
            }
            object routingInfo = BeforeMethod(_UnregisterClient57411852);
            try
            {
                // The descriptor is forwarded as the same reference the caller passed; nothing
                // here checks it for null.
                return CalleeContract.UnregisterClient(descriptor);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// This member takes no parameters, so the proxy adds no argument handling and simply
        /// returns the callee's answer.
        /// </summary>
        public bool ListenersExist()
        {
            if( _ListenersExist2670814 == null )
            {
                // An empty Type array describes a member with no parameters.
                _ListenersExist2670814 = GetMethodInfo(typeof(IClientAnnunciator),"ListenersExist",new Type[]{});
            }
            object routingInfo = BeforeMethod(_ListenersExist2670814);
            try
            {
                return CalleeContract.ListenersExist();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// The proxy forwards the message as received. It does not check or copy it, so a null
        /// message reaches the callee.
        /// </summary>
        public SendMessageResult SendMessage( Message message )
        {
            if( _SendMessage50584397 == null )
            {
                _SendMessage50584397 = GetMethodInfo(typeof(IClientAnnunciator),"SendMessage",new Type[]{typeof(Message)});
            }
            // The MethodInfo given to BeforeMethod is the one cached for SendMessage, so the hook
            // sees which interface member is being called.
            object routingInfo = BeforeMethod(_SendMessage50584397);
            try
            {
                return CalleeContract.SendMessage(message);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// OnUserAction and GetPluginState are called through a cast to IContract, not through the
        /// IClientAnnunciator-typed CalleeContract. If the callee object does not implement
        /// IContract at run time, the cast throws InvalidCastException inside the try, and
        /// AfterMethod still runs.
        /// </summary>
        public void OnUserAction( global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo )
        {
            if( _OnUserAction27090548 == null )
            {
                // The lookup names IClientAnnunciator as the declaring type, even though the call
                // itself is made through IContract.
                _OnUserAction27090548 = GetMethodInfo(typeof(IClientAnnunciator),"OnUserAction",new Type[]{typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            // The void callee call still sits between BeforeMethod and AfterMethod. The proxy
            // returns nothing of its own and passes through only exceptions.
            object routingInfo = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// Returns whatever the callee's IContract implementation produces, null included, because
        /// nothing here inspects the value.
        /// </summary>
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if( _GetPluginState48239842 == null )
            {
                // This lookup is parameterless, like ListenersExist. The two are told apart only
                // by member name.
                _GetPluginState48239842 = GetMethodInfo(typeof(IClientAnnunciator),"GetPluginState",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetPluginState48239842);
            try
            {
                // This call goes through the same IContract cast as OnUserAction, and a failed
                // cast behaves the same way.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                // This finally is the last step before the PluginStateInfo is handed to the
                // caller.
                AfterMethod(routingInfo);
            }
        }
    }


    // Auto-generated class
    internal sealed class BiosAttributesProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.BiosAttributes.IBiosAttributes>, Torritix.Enterprise.Client.Framework.Contract.BiosAttributes.IBiosAttributes, IContract
    {
        /// <summary>
        /// This proxy forwards only the two members that every proxy in this file implements, so it
        /// needs just these two caches.
        /// </summary>
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        // constructor
        public BiosAttributesProxy( Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.BiosAttributes.IBiosAttributes calleeContract, Action<Type> activateCallee ) : base( callerContractType, calleeContract, activateCallee )
        {
        }

        // IBiosAttributes
        public void OnUserAction( global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo )
        {
            if( _OnUserAction27090548 == null )
            {
                // This lookup is made against IBiosAttributes, so its result is cached apart from
                // the same-named field in ClientAnnunciatorProxy, even though both describe
                // OnUserAction.
                _OnUserAction27090548 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BiosAttributes.IBiosAttributes),"OnUserAction",new Type[]{typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            // The order is the same as in every proxy method: resolve, BeforeMethod, callee call,
            // then AfterMethod in finally.
            object routingInfo = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                // AfterMethod receives this call's own routingInfo, which is a local. Overlapping
                // calls on other threads each carry their own.
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// This is the same IContract-cast forwarding as in the other proxies, here bound to the
        /// IBiosAttributes cache.
        /// </summary>
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if( _GetPluginState48239842 == null )
            {
                // The empty Type array means this MethodInfo is looked up and cached once per
                // process, on the first call, for every BiosAttributesProxy instance.
                _GetPluginState48239842 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BiosAttributes.IBiosAttributes),"GetPluginState",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetPluginState48239842);
            try
            {
                // If the callee does not implement IContract, the cast fails here, and the
                // exception leaves after AfterMethod runs.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }
    }


    // Auto-generated class
    internal sealed class BiosAlertProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.BiosAlert.IBiosAlert>, Torritix.Enterprise.Client.Framework.Contract.BiosAlert.IBiosAlert, IContract, Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.IDtpCallback
    {
        /// <summary>
        /// This proxy also implements IDtpCallback, so it keeps a third cache for that interface's
        /// callback member.
        /// </summary>
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;
        private static MethodInfo _ReceiveSubscriptionData32831027;

        // constructor
        public BiosAlertProxy( Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.BiosAlert.IBiosAlert calleeContract, Action<Type> activateCallee ) : base( callerContractType, calleeContract, activateCallee )
        {
        }

        // IBiosAlert
        public void OnUserAction( global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo )
        {
            // This check works like the ones in the other proxies but reads BiosAlertProxy's own
            // static field.
            if( _OnUserAction27090548 == null )
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BiosAlert.IBiosAlert),"OnUserAction",new Type[]{typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            // BeforeMethod gets the MethodInfo looked up against IBiosAlert.
            object routingInfo = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// This is GetPluginState forwarded through the IContract cast, with its result returned
        /// unchanged.
        /// </summary>
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if( _GetPluginState48239842 == null )
            {
                // This is a parameterless lookup against IBiosAlert, done on the first call only.
                _GetPluginState48239842 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BiosAlert.IBiosAlert),"GetPluginState",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetPluginState48239842);
            try
            {
                // The callee must implement IContract at run time for this cast to succeed.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IDtpCallback
        public void ReceiveSubscriptionData( List<global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.StampedDatatypeItem> items )
        {
            // The callback member gets the same cache-then-bracket treatment as the contract
            // members, so the hooks also see incoming subscription data.
            if( _ReceiveSubscriptionData32831027 == null )
            {
                // The declaring type named here is IBiosAlert, while the call goes through
                // IDtpCallback. The parameter type is the closed generic List of
                // StampedDatatypeItem, so a lookup with another element type would not match.
                _ReceiveSubscriptionData32831027 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BiosAlert.IBiosAlert),"ReceiveSubscriptionData",new Type[]{typeof(global::System.Collections.Generic.List<global::Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.StampedDatatypeItem>)});
            }
            // BeforeMethod runs for every data delivery, not just for calls made through the
            // IBiosAlert members.
            object routingInfo = BeforeMethod(_ReceiveSubscriptionData32831027);
            try
            {
                ((Torritix.Enterprise.Client.Framework.Contract.DtpAdapter.IDtpCallback)CalleeContract).ReceiveSubscriptionData(items);
            }
            finally
            {
                // The list reaches the callee as the same instance the caller passed, so changes
                // the callee makes to it are visible to the caller afterwards.
                AfterMethod(routingInfo);
            }
        }
    }


    // Auto-generated class
    internal sealed class BatteryProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.Battery.IBattery>, Torritix.Enterprise.Client.Framework.Contract.Battery.IBattery, IContract
    {
        /// <summary>
        /// As in BiosAttributesProxy, only the two members this file's proxies all share are cached
        /// here.
        /// </summary>
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        // constructor
        public BatteryProxy( Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Battery.IBattery calleeContract, Action<Type> activateCallee ) : base( callerContractType, calleeContract, activateCallee )
        {
        }

        // IBattery
        public void OnUserAction( global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo )
        {
            // On the first OnUserAction call through any BatteryProxy, the field is null and gets
            // filled. Later calls on any instance reuse it.
            if( _OnUserAction27090548 == null )
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Battery.IBattery),"OnUserAction",new Type[]{typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            // The callee is reached only after BeforeMethod returns.
            object routingInfo = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                // This finally runs on both a normal return and an exception from the IContract
                // call.
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// This returns the PluginStateInfo the callee provides, with no wrapping.
        /// </summary>
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if( _GetPluginState48239842 == null )
            {
                // This is looked up against IBattery with an empty parameter list.
                _GetPluginState48239842 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Battery.IBattery),"GetPluginState",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetPluginState48239842);
            try
            {
                // The IContract cast is evaluated on every call and is not cached like the
                // MethodInfo.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                // The returned value is already computed when AfterMethod runs.
                AfterMethod(routingInfo);
            }
        }
    }


    // Auto-generated class
    internal sealed class BatteryExtenderProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender>, Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender, IContract
    {
        /// <summary>
        /// This proxy has one interface-specific member, OverridePersona, plus the two shared ones.
        /// </summary>
        private static MethodInfo _OverridePersona3714320;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        // constructor
        public BatteryExtenderProxy( Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender calleeContract, Action<Type> activateCallee ) : base( callerContractType, calleeContract, activateCallee )
        {
        }

        // IBatteryExtender
        public bool OverridePersona( string persona )
        {
            // The null check means the lookup happens only once per process for this member.
            if( _OverridePersona3714320 == null )
            {
                // The single string parameter in the Type array selects the OverridePersona that
                // takes one string.
                _OverridePersona3714320 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender),"OverridePersona",new Type[]{typeof(string)});
            }
            // The hooks see the MethodInfo for OverridePersona, not the argument value, which goes
            // only to the callee.
            object routingInfo = BeforeMethod(_OverridePersona3714320);
            try
            {
                // The persona string is passed through unchanged, including null or an empty
                // string. The proxy does no validation.
                return CalleeContract.OverridePersona(persona);
            }
            finally
            {
                // The callee's bool result waits until this finally completes.
                AfterMethod(routingInfo);
            }
        }

        // IBatteryExtender
        public void OnUserAction( global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo )
        {
            // This is the same OnUserAction pattern, with the cache bound to IBatteryExtender.
            if( _OnUserAction27090548 == null )
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender),"OnUserAction",new Type[]{typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            // If BeforeMethod throws here, the IContract cast and the callee are both skipped.
            object routingInfo = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        /// <summary>
        /// This is GetPluginState for IBatteryExtender, forwarded through IContract.
        /// </summary>
        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if( _GetPluginState48239842 == null )
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BatteryExtender.IBatteryExtender),"GetPluginState",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetPluginState48239842);
            try
            {
                // A failed cast or a callee exception propagates only after AfterMethod.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }
    }


    // Auto-generated class
    internal sealed class BasicSampleProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample>, Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample, IContract
    {
        /// <summary>
        /// There are four caches: two for IBasicSample's own members and two for the shared ones.
        /// </summary>
        private static MethodInfo _Initialize23531256;
        private static MethodInfo _SampleMethod43913588;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        // constructor
        public BasicSampleProxy( Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample calleeContract, Action<Type> activateCallee ) : base( callerContractType, calleeContract, activateCallee )
        {
        }

        // IBasicSample
        public void Initialize()
        {
            // The first Initialize call does the lookup, and every later call reuses the cached
            // MethodInfo.
            if( _Initialize23531256 == null )
            {
                _Initialize23531256 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample),"Initialize",new Type[]{});
            }
            object routingInfo = BeforeMethod(_Initialize23531256);
            try
            {
                // This call returns void, so the finally block is all that follows it; there is no
                // value to pass back.
                CalleeContract.Initialize();
            }
            finally
            {
                // AfterMethod runs even if Initialize throws, and the exception then reaches the
                // caller.
                AfterMethod(routingInfo);
            }
        }

        // IBasicSample
        public bool SampleMethod( bool sampleFlag )
        {
            // SampleMethod has its own field, so its first call does not depend on Initialize
            // having run.
            if( _SampleMethod43913588 == null )
            {
                // Here the Type array holds typeof(bool), matching the one bool parameter.
                _SampleMethod43913588 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample),"SampleMethod",new Type[]{typeof(bool)});
            }
            object routingInfo = BeforeMethod(_SampleMethod43913588);
            try
            {
                // The bool is copied into the call, and the callee's bool result is returned as
                // is.
                return CalleeContract.SampleMethod(sampleFlag);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IBasicSample
        public void OnUserAction( global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo )
        {
            // This is the same OnUserAction forwarding as in the other proxies, cached against
            // IBasicSample.
            if( _OnUserAction27090548 == null )
            {
                _OnUserAction27090548 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample),"OnUserAction",new Type[]{typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object routingInfo = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            // A parameterless lookup, done once for all BasicSampleProxy instances.
            if( _GetPluginState48239842 == null )
            {
                _GetPluginState48239842 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.BasicSample.IBasicSample),"GetPluginState",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetPluginState48239842);
            try
            {
                // This call goes through the IContract cast like every GetPluginState in this
                // file.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }
    }


    // Auto-generated class
    internal sealed class AudioProxy : Proxy<Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio>, Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio, IContract
    {
        /// <summary>
        /// There are fifteen caches, one for each member this proxy forwards. Each is filled
        /// independently on that member's first call.
        /// </summary>
        private static MethodInfo _GetAudioSupportedFeaturesList31129765;
        private static MethodInfo _IsAudioDriverCurrent56879560;
        private static MethodInfo _SyncServerData20713879;
        private static MethodInfo _GetMAVersion28103867;
        private static MethodInfo _EnrolledDeviceInfoList44306153;
        private static MethodInfo _UnEnrolledDeviceInfoList27159451;
        private static MethodInfo _DeleteEnrollmentDeviceInfo61540564;
        private static MethodInfo _GetEnrollmentFinalResult30546911;
        private static MethodInfo _SetEnrollmentDeviceInfo16828431;
        private static MethodInfo _StartSoloModeRecording37803903;
        private static MethodInfo _StopSoloModeRecording59999699;
        private static MethodInfo _IsSoloModeRecording23268596;
        private static MethodInfo _GetSoloModeRecordingResult21439447;
        private static MethodInfo _OnUserAction27090548;
        private static MethodInfo _GetPluginState48239842;

        // constructor
        public AudioProxy( Type callerContractType, Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio calleeContract, Action<Type> activateCallee ) : base( callerContractType, calleeContract, activateCallee )
        {
        }

        // IAudio
        public string[] GetAudioSupportedFeaturesList()
        {
            // The first call fills this field; it is not shared with any other Audio member.
            if( _GetAudioSupportedFeaturesList31129765 == null )
            {
                _GetAudioSupportedFeaturesList31129765 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"GetAudioSupportedFeaturesList",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetAudioSupportedFeaturesList31129765);
            try
            {
                // The array is the callee's own instance. The proxy neither copies it nor guards
                // against null, so the caller can modify what the callee returned.
                return CalleeContract.GetAudioSupportedFeaturesList();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public bool IsAudioDriverCurrent()
        {
            if( _IsAudioDriverCurrent56879560 == null )
            {
                _IsAudioDriverCurrent56879560 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"IsAudioDriverCurrent",new Type[]{});
            }
            object routingInfo = BeforeMethod(_IsAudioDriverCurrent56879560);
            try
            {
                // The callee's bool answer passes through unchanged.
                return CalleeContract.IsAudioDriverCurrent();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public bool SyncServerData( string syncType )
        {
            if( _SyncServerData20713879 == null )
            {
                _SyncServerData20713879 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"SyncServerData",new Type[]{typeof(string)});
            }
            object routingInfo = BeforeMethod(_SyncServerData20713879);
            try
            {
                // syncType goes to the callee untouched; nothing here checks for null or empty
                // values.
                return CalleeContract.SyncServerData(syncType);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public Version GetMAVersion()
        {
            if( _GetMAVersion28103867 == null )
            {
                // The Version type here comes from the System namespace imported at the top of the
                // file.
                _GetMAVersion28103867 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"GetMAVersion",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetMAVersion28103867);
            try
            {
                return CalleeContract.GetMAVersion();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public List<VoiceSignatureInfoData> EnrolledDeviceInfoList()
        {
            if( _EnrolledDeviceInfoList44306153 == null )
            {
                _EnrolledDeviceInfoList44306153 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"EnrolledDeviceInfoList",new Type[]{});
            }
            object routingInfo = BeforeMethod(_EnrolledDeviceInfoList44306153);
            try
            {
                // The List is returned by reference, so the caller and the callee share the same
                // instance.
                return CalleeContract.EnrolledDeviceInfoList();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public List<VoiceSignatureInfoData> UnEnrolledDeviceInfoList()
        {
            if( _UnEnrolledDeviceInfoList27159451 == null )
            {
                // Enrolled and UnEnrolled lookups are both parameterless, and only their names
                // tell them apart.
                _UnEnrolledDeviceInfoList27159451 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"UnEnrolledDeviceInfoList",new Type[]{});
            }
            object routingInfo = BeforeMethod(_UnEnrolledDeviceInfoList27159451);
            try
            {
                return CalleeContract.UnEnrolledDeviceInfoList();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public bool DeleteEnrollmentDeviceInfo( VoiceSignatureInfoData data )
        {
            if( _DeleteEnrollmentDeviceInfo61540564 == null )
            {
                // DeleteEnrollmentDeviceInfo and SetEnrollmentDeviceInfo share the parameter array
                // of one VoiceSignatureInfoData, so the member name decides which MethodInfo is
                // found.
                _DeleteEnrollmentDeviceInfo61540564 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"DeleteEnrollmentDeviceInfo",new Type[]{typeof(VoiceSignatureInfoData)});
            }
            object routingInfo = BeforeMethod(_DeleteEnrollmentDeviceInfo61540564);
            try
            {
                return CalleeContract.DeleteEnrollmentDeviceInfo(data);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public EnrollmentResult GetEnrollmentFinalResult()
        {
            if( _GetEnrollmentFinalResult30546911 == null )
            {
                _GetEnrollmentFinalResult30546911 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"GetEnrollmentFinalResult",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetEnrollmentFinalResult30546911);
            try
            {
                // The EnrollmentResult is returned exactly as the callee gives it.
                return CalleeContract.GetEnrollmentFinalResult();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public bool SetEnrollmentDeviceInfo( VoiceSignatureInfoData data )
        {
            if( _SetEnrollmentDeviceInfo16828431 == null )
            {
                _SetEnrollmentDeviceInfo16828431 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"SetEnrollmentDeviceInfo",new Type[]{typeof(VoiceSignatureInfoData)});
            }
            object routingInfo = BeforeMethod(_SetEnrollmentDeviceInfo16828431);
            try
            {
                // The data object is passed as the caller's own reference.
                return CalleeContract.SetEnrollmentDeviceInfo(data);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public bool StartSoloModeRecording( EnrollmentStep step, TimeSpan duration )
        {
            if( _StartSoloModeRecording37803903 == null )
            {
                // Two parameter types are given in declaration order: EnrollmentStep, then
                // TimeSpan. Swapping them would describe a different signature.
                _StartSoloModeRecording37803903 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"StartSoloModeRecording",new Type[]{typeof(EnrollmentStep),typeof(TimeSpan)});
            }
            object routingInfo = BeforeMethod(_StartSoloModeRecording37803903);
            try
            {
                // Both arguments are forwarded in the same order. TimeSpan is a struct, so the
                // callee gets a copy, and the caller's duration cannot be changed through it.
                return CalleeContract.StartSoloModeRecording(step, duration);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public bool StopSoloModeRecording( EnrollmentStep step )
        {
            if( _StopSoloModeRecording59999699 == null )
            {
                // Stop takes only the EnrollmentStep, so its parameter array is the first element
                // of Start's.
                _StopSoloModeRecording59999699 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"StopSoloModeRecording",new Type[]{typeof(EnrollmentStep)});
            }
            object routingInfo = BeforeMethod(_StopSoloModeRecording59999699);
            try
            {
                // The bool from the callee is returned after AfterMethod.
                return CalleeContract.StopSoloModeRecording(step);
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public bool IsSoloModeRecording()
        {
            if( _IsSoloModeRecording23268596 == null )
            {
                // This is a parameterless lookup, cached separately from the other Solo-mode
                // members.
                _IsSoloModeRecording23268596 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"IsSoloModeRecording",new Type[]{});
            }
            object routingInfo = BeforeMethod(_IsSoloModeRecording23268596);
            try
            {
                return CalleeContract.IsSoloModeRecording();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public EnrollmentResult GetSoloModeRecordingResult()
        {
            if( _GetSoloModeRecordingResult21439447 == null )
            {
                _GetSoloModeRecordingResult21439447 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"GetSoloModeRecordingResult",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetSoloModeRecordingResult21439447);
            try
            {
                // This result is forwarded untouched and has the same EnrollmentResult type as
                // GetEnrollmentFinalResult.
                return CalleeContract.GetSoloModeRecordingResult();
            }
            finally
            {
                AfterMethod(routingInfo);
            }
        }

        // IAudio
        public void OnUserAction( global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo )
        {
            if( _OnUserAction27090548 == null )
            {
                // This is OnUserAction looked up against IAudio, which is the last of this file's
                // seven OnUserAction caches.
                _OnUserAction27090548 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"OnUserAction",new Type[]{typeof(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)});
            }
            object routingInfo = BeforeMethod(_OnUserAction27090548);
            try
            {
                ((IContract)CalleeContract).OnUserAction(actionInfo);
            }
            finally
            {
                // This finally runs whether or not the IContract cast succeeded.
                AfterMethod(routingInfo);
            }
        }

        public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
        {
            if( _GetPluginState48239842 == null )
            {
                // The same parameterless GetPluginState lookup is bound here to IAudio's type.
                _GetPluginState48239842 = GetMethodInfo(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),"GetPluginState",new Type[]{});
            }
            object routingInfo = BeforeMethod(_GetPluginState48239842);
            try
            {
                // A cast failure or callee exception is raised here and surfaces to the caller
                // after the finally.
                return ((IContract)CalleeContract).GetPluginState();
            }
            finally
            {
                // AfterMethod closes the bracket opened by BeforeMethod on this call.
                AfterMethod(routingInfo);
            }
        }
    }

}
