// Stand-in for Steamworks.NET's SteamAPI, CallResult<T> and Callback<T> (Steam client, a sign-in service, not
// available here): Init signs in the one local user and loads the stand-in's file; calls that Steam answers later
// post their result, and the next RunCallbacks hands it to the CallResult set for that call, or to every
// registered Callback of its type.
using System;
using System.Collections.Generic;

namespace Steamworks {
  public static class SteamAPI {
    public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }
    public static bool IsSteamRunning() { return true; }

    public static bool Init() {
      if (!SteamStandIn.loaded) SteamStandIn.Load();
      SteamStandIn.initialized = true;
      return true;
    }

    public static void Shutdown() {
      SteamStandIn.initialized = SteamStandIn.loaded = SteamStandIn.statsReceived = false;
      SteamStandIn.posted.Clear();
      SteamStandIn.waiting.Clear();
    }

    /// Delivers the results posted before this call; results posted by the handlers wait for the next one.
    public static void RunCallbacks() {
      var batch = SteamStandIn.posted.ToArray();
      SteamStandIn.posted.Clear();
      foreach (var (call, result) in batch) {
        if (call != 0) {
          if (SteamStandIn.waiting.Remove(call, out var deliver)) deliver(result);
        } else {
          if (result is UserStatsReceived_t) SteamStandIn.statsReceived = true;
          foreach (var listener in SteamStandIn.listeners.ToArray()) listener(result);
        }
      }
    }
  }

  public sealed class CallResult<T> where T : struct {
    public delegate void APIDispatchDelegate(T param, bool bIOFailure);
    APIDispatchDelegate func;
    ulong call;

    public static CallResult<T> Create(APIDispatchDelegate func = null) { return new CallResult<T>(func); }
    public CallResult(APIDispatchDelegate func = null) { this.func = func; }

    /// Waits for the given call's result, forgetting any call it was waiting for.
    public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null) {
      if (func != null) this.func = func;
      Cancel();
      call = hAPICall.m_SteamAPICall;
      if (call != 0) SteamStandIn.waiting[call] = Deliver;
    }

    public bool IsActive() { return call != 0; }

    public void Cancel() {
      if (call != 0) SteamStandIn.waiting.Remove(call);
      call = 0;
    }

    void Deliver(object result) {
      call = 0;
      func?.Invoke((T)result, false);
    }
  }

  public sealed class Callback<T> where T : struct {
    public delegate void DispatchDelegate(T param);
    readonly DispatchDelegate func;
    readonly Action<object> listener;

    public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(func); }

    public Callback(DispatchDelegate func) {
      this.func = func;
      listener = result => { if (result is T t) this.func(t); };
      SteamStandIn.listeners.Add(listener);
    }

    public void Unregister() { SteamStandIn.listeners.Remove(listener); }
  }
}
