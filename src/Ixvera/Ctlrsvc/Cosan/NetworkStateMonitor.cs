/*
 * Tracks one wired adapter's state and reports changes to a single observer. The constructor opens
 * a dot3 client handle, subscribes to system network availability and address events, and starts a
 * timer. Each of these triggers UpdateStateAndNotify. That method enumerates interfaces through
 * the handle and maps the adapter's native state to a NetworkState, asking netsh for connecting or
 * connected states. On a change it retunes the timer and schedules the observer callback on the
 * active object. Stop detaches the events and closes the handle.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using Ixvera.IFace.Cosani;
using Ixvera.Proglibs.AO;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Ctlrsvc.Cosan {
  internal class NetworkStateMonitor
  {
    private readonly Guid mAdapterGuid;
    IntPtr mClientHandle = IntPtr.Zero;
    /// <summary>
    /// Set by every constructor, so it holds only the most recently created monitor.
    /// </summary>
    private static NetworkStateMonitor mInstance;

    private readonly IActiveObject mActiveObject;
    private readonly IInner<INetworkStatusNotifications> mObserver;
    
    private Timer mMonitorTimer;

    /// <summary>
    /// Starts as NotEnabled, so an adapter first found NotEnabled produces no initial notification.
    /// </summary>
    private NetworkState mCurrentState = NetworkState.NotEnabled;

    public NetworkStateMonitor(IActiveObject activeObject, INetworkStatusNotifications observer, Guid adapterGuid){
      mInstance = this;

      mActiveObject = activeObject;
      // The observer becomes an inner of the active object, so its callback is reached through
      // actions scheduled on that object.
      mObserver = mActiveObject.CreateInner(observer);

      mAdapterGuid = adapterGuid;

      uint ret, negotiatedVersion;
      // The return code is only traced; if enumeration later fails, GetAdapterState reports
      // Disabled.
      ret = NativeMethods.Dot3OpenHandle(1, IntPtr.Zero, out negotiatedVersion, out mClientHandle);
      Dus.Trace2(string.Format("Open Result: {0} version: {1}", ret, negotiatedVersion));

      NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
      NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;

      // Polls every 60 seconds until a state change retunes the interval.
      mMonitorTimer = new Timer(60000);
      mMonitorTimer.Elapsed += MonitorTimer_Elapsed;
      mMonitorTimer.Enabled = true;
    }

    void NetworkChange_NetworkAddressChanged(object sender, EventArgs e){
      Dus.Trace2("Address changed");
      UpdateStateAndNotify();
    }

    void MonitorTimer_Elapsed(object sender, ElapsedEventArgs e){
      UpdateStateAndNotify();
    }

    void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e){
      Dus.Trace2(string.Format("Availablity changed to: {0}",e.IsAvailable));
      UpdateStateAndNotify();
    }

    public void Stop(){
      mMonitorTimer.Stop();

      NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
      NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;

      // Clearing the handle makes a repeated Stop skip the native close.
      if (mClientHandle != IntPtr.Zero) {
        uint ret = NativeMethods.Dot3CloseHandle(mClientHandle, IntPtr.Zero);
        Dus.Trace2(string.Format("Close Result: {0}", ret));
        mClientHandle = IntPtr.Zero;
      }
    }

    private NativeMethods.Dot3InterfaceState GetAdapterState() {
      IntPtr pIfList;
      if (NativeMethods.Dot3EnumInterfaces(mClientHandle, IntPtr.Zero, out pIfList) == 0){
        try {
          var header = (NativeMethods.Dot3InterfaceInfoListHeader) Marshal.PtrToStructure(pIfList, typeof(NativeMethods.Dot3InterfaceInfoListHeader));
          
          // The list is a header of two uints followed by packed entries, so the first entry
          // starts 8 bytes in and each step advances by one marshalled entry size.
          long pEntries = pIfList.ToInt64() + Marshal.SizeOf(header);
          for (int i = 0; i < header.numberOfItems; ++i){
            var ifInfo = (NativeMethods.Dot3InterfaceInfo) Marshal.PtrToStructure(new IntPtr(pEntries), typeof(NativeMethods.Dot3InterfaceInfo));
            pEntries += Marshal.SizeOf(ifInfo);

            if (mAdapterGuid == ifInfo.interfaceGuid)
              return ifInfo.isState;
          }
        }
        finally {
          // Frees the native list on every exit, including the early return on a GUID match.
          NativeMethods.Dot3FreeMemory(pIfList);
        }
      }
      // Also the result when enumeration fails or the adapter GUID is not in the list.
      return NativeMethods.Dot3InterfaceState.Disabled; // default
    }

    private NetworkState CalculateState() {
      NativeMethods.Dot3InterfaceState interfaceState = GetAdapterState();
      
      Dus.Trace2(string.Format("interfaceState: {0}", interfaceState));
      switch (interfaceState){
        case NativeMethods.Dot3InterfaceState.Disabled:
          return NetworkState.NotEnabled;
        case NativeMethods.Dot3InterfaceState.OneXDisabled:
          return NetworkState.NoAuthentication;
        case NativeMethods.Dot3InterfaceState.CableUnplugged:
          return NetworkState.CableUnplugged;
        case NativeMethods.Dot3InterfaceState.Connecting:
        case NativeMethods.Dot3InterfaceState.Connected:
          // consult the deity with multiple aliases
          return NetshWrapper.GetNetworkConnectionStatus(mAdapterGuid);
        case NativeMethods.Dot3InterfaceState.Failed:
        case NativeMethods.Dot3InterfaceState.Blocked:
          return NetworkState.AuthenticationFailed;
      }

      return NetworkState.NotEnabled; // default
    }

    /// <summary>
    /// Locks on this instance, so timer and network event callbacks, which may run on different
    /// threads, never compute or update mCurrentState at the same time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private void UpdateStateAndNotify() {
      NetworkState calculatedState = CalculateState();

      if (mCurrentState != calculatedState){
        mCurrentState = calculatedState;
        Dus.Trace2(string.Format("State change: {0}",mCurrentState));

        // Example: Authenticating polls every second, NoAuthenticator every 15 seconds, and any
        // other state every 60; the interval changes only when the state changes.
        switch (mCurrentState){
          case NetworkState.NoAuthenticator:
            mMonitorTimer.Interval = 15000;
            break;
          case NetworkState.Authenticating:
            mMonitorTimer.Interval = 1000;
            break;
          default:
            mMonitorTimer.Interval = 60000;
            break;
        }

        // The notification is queued, not awaited, and carries the captured calculatedState rather
        // than reading the field later.
        mActiveObject.Schedule(() => mObserver.Value.StateChanged(calculatedState));
      }
    }
  }
}
