// Stand-in for the Steamworks.NET types the game names (Steamworks): handle and id structs, result
// structs, enums and CallResult<T>. Steam is a storefront and sign-in service and is not running
// here: a CallResult never calls its handler.
using System;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }

    /// <summary>
    /// Only two of the Steamworks item-state flags are declared, with the library's values.
    /// </summary>
    [Flags]
    public enum EItemState
    {
        k_EItemStateNone = 0, k_EItemStateInstalled = 4
    }

    public enum EWorkshopFileType { k_EWorkshopFileTypeFirst = 0 }

    /// <summary>
    /// This struct and the id and handle structs below have no == or != operators and no explicit
    /// casts to or from their number, all of which Steamworks.NET defines, so compare them with
    /// Equals.
    /// </summary>
    public struct AppId_t : IEquatable<AppId_t>, IComparable<AppId_t>
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
        public int CompareTo(AppId_t other) { return m_AppId.CompareTo(other.m_AppId); }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct CSteamID : IEquatable<CSteamID>, IComparable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public int CompareTo(CSteamID other) { return m_SteamID.CompareTo(other.m_SteamID); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct PublishedFileId_t : IEquatable<PublishedFileId_t>, IComparable<PublishedFileId_t>
    {
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
        public bool Equals(PublishedFileId_t other) { return m_PublishedFileId == other.m_PublishedFileId; }
        public int CompareTo(PublishedFileId_t other) { return m_PublishedFileId.CompareTo(other.m_PublishedFileId); }
        public override string ToString() { return m_PublishedFileId.ToString(); }
    }

    public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public bool Equals(SteamAPICall_t other) { return m_SteamAPICall == other.m_SteamAPICall; }
    }

    public struct UGCQueryHandle_t : IEquatable<UGCQueryHandle_t>
    {
        public static readonly UGCQueryHandle_t Invalid = new UGCQueryHandle_t(ulong.MaxValue);
        public ulong m_UGCQueryHandle;
        public UGCQueryHandle_t(ulong value) { m_UGCQueryHandle = value; }
        public bool Equals(UGCQueryHandle_t other) { return m_UGCQueryHandle == other.m_UGCQueryHandle; }
    }

    public struct UGCUpdateHandle_t : IEquatable<UGCUpdateHandle_t>
    {
        public static readonly UGCUpdateHandle_t Invalid = new UGCUpdateHandle_t(ulong.MaxValue);
        public ulong m_UGCUpdateHandle;
        public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }
        public bool Equals(UGCUpdateHandle_t other) { return m_UGCUpdateHandle == other.m_UGCUpdateHandle; }
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
    }

    public struct RemoteStorageSubscribePublishedFileResult_t
    {
        public EResult m_eResult;
    }

    public struct StartPlaytimeTrackingResult_t { public EResult m_eResult; }
    public struct StopPlaytimeTrackingResult_t { public EResult m_eResult; }

    public struct SteamUGCQueryCompleted_t
    {
        public uint m_unNumResultsReturned;
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public EResult m_eResult;
        public ulong m_ulSteamIDOwner;
    }

    /// <summary>Holds the handler for an API call's result; with Steam not running no result ever arrives.</summary>
    public sealed class CallResult<T> : IDisposable
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }

        public CallResult(APIDispatchDelegate func = null) { m_Func = func; }

        /// <summary>
        /// A null func is taken without complaint and keeps whatever handler was set before,
        /// possibly none; Steamworks.NET throws when no handler was given either here or at
        /// creation.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                m_Func = func;
            m_hAPICall = hAPICall;
        }

        public void Dispose()
        {
            m_hAPICall = SteamAPICall_t.Invalid;
            m_Func = null;
        }
    }
}
