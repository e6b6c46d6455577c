using System.Runtime.InteropServices;
using System;

namespace Ixvera.Ctlrsvc.Cosan {
  /// <remarks>
  /// Placed in a class as you can't mark struct fields with [MarshalAs(UnmanagedType.ByValTStr, SizeConst=302)] if in a struct.
  /// </remarks>
  internal class NativeMethods
  {
    /// <summary>
    /// from dot3wrapper.h, probably not complete, but monitors lan, so...
    /// </summary>
    public enum LAN_NOTIFICATION_CODE_DOT3_ACM
    {
      /// <summary>
      /// Values are listed sparsely, so a raw code not named here still casts but prints as a bare
      /// number.
      /// </summary>
      Disabled = 2,
      CableUnplugged = 3,
      Connecting = 4,
      Enabling = 5,
      Connected = 6,
      ConnectionFailed = 8,
      Configuring = 11,
      MediaChanged = 15,
      AuthFailed = 16
    }
    /// <summary>
    /// from onex.h
    /// </summary>
    public enum LAN_NOTIFICATION_CODE_ONEX
    {
      /// <summary>
      /// Implicit numbering matters: these members are 0, 1, 2, 3, and OneXNumNotifications aliases
      /// the last one, 3.
      /// </summary>
      OneXPublicNotificationBase,
      OneXNotificationTypeResultUpdate,
      OneXNotificationTypeAuthRestarted,
      OneXNotificationTypeEventInvalid,
      OneXNumNotifications = OneXNotificationTypeEventInvalid
    }
    /// <summary>
    /// from dot3wrapper.h
    /// </summary>
    [Flags]
    public enum LAN_NOTIFICATION_SOURCE : uint
    {
      /// <summary>
      /// Flags enum: sources combine with bitwise OR, and All (0xFFFF) covers every bit defined
      /// below.
      /// </summary>
      None = 0,
      All = 0xFFFF,
      Dot3ACM = 0x00000001,
      Security = 0x00000002,
      OneX = 0x00000004,
      WlanACM = 0x00000008,
      WlanMSM = 0x00000010,
      WlanSecurity = 0x00000020,
      WlanIHV = 0x00000040
    }
    /// <summary>
    /// based on info from TypeDefinitions/WlanTypeDefs,cs
    /// </summary>
    public struct LAN_NOTIFICATION_DATA
    {
      /// numeric value representing the notification source 
      public LAN_NOTIFICATION_SOURCE notificationSource;
      /// numeric value representing the notification code 
      public int notificationCode;
      /// Guid representing the interface that this notification is being sent on 
      public Guid interfaceGuid;
      /// size, in bytes of the data pointed to by pData 
      public int dataSize;
      /// pointer to a buffer containing notification-specific data
      public IntPtr dataPtr;
      /// <summary>
      /// Boxed on purpose so logging shows a named code for OneX and Dot3ACM sources; any other
      /// source, or a combined flag value, falls back to the raw int.
      /// </summary>
      public object NotificationCode
      {
        get
        {
          // Equality, not a flag test, so a notification carrying several source bits is never
          // mapped to either enum.
          if (notificationSource == LAN_NOTIFICATION_SOURCE.OneX)
          {
            return (LAN_NOTIFICATION_CODE_ONEX) notificationCode;
          }
          else if (notificationSource == LAN_NOTIFICATION_SOURCE.Dot3ACM)
          {
            return (LAN_NOTIFICATION_CODE_DOT3_ACM) notificationCode;
          }
          return notificationCode;
        }
      }
    }
    /// <summary>
    /// Type for the callback function that receives the notifications.
    /// </summary>
    public delegate void LAN_NOTIFICATION_CALLBACK(ref LAN_NOTIFICATION_DATA notificationData, IntPtr context);
    /// <summary>
    /// Every dot3api call returns a Win32 error code, and zero means success.
    /// </summary>
    [DllImport("dot3api")]
    public static extern uint Dot3OpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr ClientHandle);

    [DllImport("dot3api")]
    public static extern uint Dot3CloseHandle([In]IntPtr hClientHandle, IntPtr pReserved);

    /// <summary>
    /// Field order and count must match the native signature, since the marshaller passes arguments
    /// by position.
    /// </summary>
    [DllImport("dot3api")]
    public static extern uint Dot3RegisterNotification(IntPtr hClientHandle,
      LAN_NOTIFICATION_SOURCE dwNotifSource,
      bool bIgnoreDuplicate,
      LAN_NOTIFICATION_CALLBACK funcCallback,
      IntPtr thanksChris, 
      IntPtr pCallbackContext,
      IntPtr pReserved,
      out LAN_NOTIFICATION_SOURCE pdwPrevNotifSource);

    /// <summary>
    /// Numbering starts at 1; Disabled is also the fallback that GetAdapterState returns when
    /// enumeration fails or the adapter is not listed.
    /// </summary>
    public enum Dot3InterfaceState {
      Disabled = 1,
      OneXDisabled,
      CableUnplugged,
      Connecting,
      Connected,
      Failed,
      Blocked
    }

    /// <summary>
    /// Unicode charset makes the fixed 256-character description take 512 bytes, which sets the
    /// offset of isState and the size of each list entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet= CharSet.Unicode )]
    public struct Dot3InterfaceInfo {
      public Guid interfaceGuid;

      // The strings are supposed to be about 256 characters. We use [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 256 )] to force marshalling this string
      // as an embedded unicode array at the exact offset..that .NET architects wanted (if the string is '\0', it pads it out to 512 bytes)
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 256 )]
      public string interfaceDescription; // unicode!
      public Dot3InterfaceState isState;
    }

    /// <summary>
    /// Must match the native list header exactly, because entries are read starting at the byte
    /// right after it.
    /// </summary>
    internal struct Dot3InterfaceInfoListHeader {
      public uint numberOfItems;
      public uint index;
    }


    [DllImport("dot3api")]
    public static extern uint Dot3EnumInterfaces([In]IntPtr clientHandle, [In][Out]IntPtr pReserved,
      out IntPtr ppInterfaceList);

    [DllImport("dot3api")]
    public static extern void Dot3FreeMemory(IntPtr pMemory);

    /// <summary>
    /// Data passed with the ONEX_STATUS
    /// </summary>
    public struct ONEX_RESULT_UPDATE_DATA
    {
      /// <summary>
      /// Only valid when read from the data pointer of a OneX result-update notification.
      /// </summary>
      public ONEX_STATUS oneXStatus;
    }

    /// <summary>
    /// ONEX status (<see cref="OneXAuthStatus"/>)
    /// </summary>
    public struct ONEX_STATUS
    {
      /// <summary>
      /// the OneX authentication status
      /// </summary>
      public OneXAuthStatus authStatus;
      /// <summary>
      /// Zero on success; failure reasons are counted from ONEX_REASON_START.
      /// </summary>
      public ONEX_REASON_CODE reason;
      /// <summary>
      /// contains Win32 error codes
      /// </summary>
      public uint dwError;
    }

    /// <summary>
    /// OneX AuthStatus (includes non error failure conditions (actually all are in my opnion))
    /// </summary>
    public enum OneXAuthStatus : uint
    {
      /// <summary>
      /// Status = 0
      /// The status is not yet known; authentication didn't happen or was interrupted (e.g., connection got disconnected).
      /// </summary>
      OneXAuthNotStarted,

      /// <summary>
      /// Status = 1
      /// Authentication is still in progress and no parameter fields have been passed.
      /// </summary>
      OneXAuthInProgress,

      /// <summary>
      /// Status = 2
      /// Authentication failed because the peer did not advance the authentication exchange.
      /// 0 _dwError: Win32 Error code returned when authentication failed.
      /// </summary>
      OneXAuthNoAuthenticatorFound,

      /// <summary>
      /// Status = 3
      /// Authentication succeeded.
      /// </summary>
      OneXAuthSuccess,

      /// <summary>
      /// Status = 4
      /// Authentication failed because of a bad response from the authenticating peer.
      /// 0 _dwReasonCode: Authentication failure reason code.
      /// 1 _dwError: Win32 error code returned when authentication failed.
      /// </summary>
      OneXAuthFailure,

      /// <summary>
      /// Status = 5
      /// The auth status is invalid; typically this means we are using old OneX data.
      /// </summary>
      OneXAuthInvalid,
    }

    // from onex.h, not sure why ONEX_REASON_CODE start at 327680 but do
    public enum ONEX_REASON_CODE
    {
      /// <summary>success</summary>
      ONEX_REASON_CODE_SUCCESS = 0,

      /// <summary>first error code</summary>
      ONEX_REASON_START = 327680,

      /// <summary>we cannot infer a user identity based on the result of our logon evaluation</summary>
      ONEX_UNABLE_TO_IDENTIFY_USER = 327681,

      /// <summary>the identity specified by the user could not be found by the peer</summary>
      ONEX_IDENTITY_NOT_FOUND = 327682,

      /// <summary>the UI was required but was flagged as disabled</summary>
      ONEX_UI_DISABLED = 327683,

      /// <summary>the user interface failed while retrieving input</summary>
      ONEX_UI_FAILURE = 327684,

      /// <summary>the peer sent a failure packet</summary>
      ONEX_EAP_FAILURE_RECEIVED = 327685,

      /// <summary>peer acknowledged logoff or the authentication period timer expired</summary>
      ONEX_AUTHENTICATOR_NO_LONGER_PRESENT = 327686,

      /// <summary>the authenticator failed to respond to a request for identity</summary>
      ONEX_NO_RESPONSE_TO_IDENTITY = 327687,

      /// <summary>the onex profile XML is not of a supported version</summary>
      ONEX_PROFILE_VERSION_NOT_SUPPORTED = 327688,

      /// <summary>the onex XML profile length exceeds the maximum permitted length</summary>
      ONEX_PROFILE_INVALID_LENGTH = 327689,

      /// <summary>the EAP type in the onex profile is set and is disallowed by group policy</summary>
      ONEX_PROFILE_DISALLOWED_EAP_TYPE = 327690,

      /// <summary>the eap type or the onex flags is invalid</summary>
      ONEX_PROFILE_INVALID_EAP_TYPE_OR_FLAG = 327691,

      /// <summary>the onex flags are invalid specifically, for the access type of the interface</summary>
      ONEX_PROFILE_INVALID_ONEX_FLAGS = 327692,

      /// <summary>one or more timer values exceeds its permitted range</summary>
      ONEX_PROFILE_INVALID_TIMER_VALUE = 327693,

      /// <summary>supplicant mode does not match the "machine_only" mode from PEAP config properties</summary>
      ONEX_PROFILE_INVALID_SUPPLICANT_MODE = 327694,

      /// <summary>the authentication mode is invalid, specifically, its EAP type must be no-auth</summary>
      ONEX_PROFILE_INVALID_AUTH_MODE = 327695,

      /// <summary>one or more raw eap connection properties is invalid</summary>
      ONEX_PROFILE_INVALID_EAP_CONNECTION_PROPERTIES = 327696,

      /// <summary>the UI request was canceled</summary>
      ONEX_UI_CANCELLED = 327697,

      /// <summary>the explicit credentials supplied in the onex profile are invalid</summary>
      ONEX_PROFILE_INVALID_EXPLICIT_CREDENTIALS = 327698,

      /// <summary>the explicit credentials supplied in the onex profile have expired</summary>
      ONEX_PROFILE_EXPIRED_EXPLICIT_CREDENTIALS = 327699,

      /// <summary>the user interface was not permitted to ask for input</summary>
      ONEX_UI_NOT_PERMITTED = 327700
    }
  }
}
