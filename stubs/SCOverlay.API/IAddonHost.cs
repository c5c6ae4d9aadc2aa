// Stand-in for the overlay host's API: the host program that brings it is not rebuilt here.
using System;

namespace SCOverlay.API;

/// <summary>Was der Host dem Addon anbietet.</summary>
public interface IAddonHost
{
    void LogError(string message, Exception ex);
    void InvalidateOverlay();
}
