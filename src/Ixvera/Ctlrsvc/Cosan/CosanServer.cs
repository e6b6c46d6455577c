/*
 * Serves the certificate tools and per-observer network adapter subscriptions. One certificate
 * provider instance is shared by all callers. The observer-to-monitor dictionary is an inner of a
 * single active object, so every add, stop and remove runs as an action scheduled on it. Both
 * subscription calls block until their action finishes.
 */
using System;
using System.Collections.Generic;
using Ixvera.IFace.Cosani;
using Ixvera.Proglibs.AO;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Ctlrsvc.Cosan {
  internal class CosanServer : ICosan {
    private readonly IInner<Dictionary<INetworkStatusNotifications, NetworkStateMonitor>> mNetworkMonitors;
    private IActiveObject mActiveObject;
    private readonly ICertificateToolsServiceProvider mCertificateToolsProvider = new CertificateToolsServiceProvider();

    public CosanServer(){
      mActiveObject = ActiveObjectFactory.CreateActiveObject();
      mNetworkMonitors = mActiveObject.CreateInner(new Dictionary<INetworkStatusNotifications, NetworkStateMonitor>());
    }

    #region CosanService Implementation
    public ICertificateToolsServiceProvider GetCertificateToolsServiceProvider(){
      return mCertificateToolsProvider;
    }

    public void SubscribeNetworkAdapterState(string adapterGuid, INetworkStatusNotifications observer){
      mActiveObject.Schedule(() => {
        // Add throws for an observer already subscribed, and the Guid constructor throws for an
        // adapterGuid that is not a valid GUID string.
        mNetworkMonitors.Value.Add(observer, new NetworkStateMonitor(mActiveObject, observer,new Guid(adapterGuid)));
      }).Wait();
    }

    public void UnsubscribeNetworkAdapterState(INetworkStatusNotifications observer){
      mActiveObject.Schedule(() => {
        Dus.Assert(mNetworkMonitors.Value.ContainsKey(observer),"Not subscribed");
        // Stop must come before removal so the monitor detaches its events, stops its timer and
        // closes its native handle.
        mNetworkMonitors.Value[observer].Stop();
        mNetworkMonitors.Value.Remove(observer);
      }).Wait();
    }
    #endregion
  }
}
