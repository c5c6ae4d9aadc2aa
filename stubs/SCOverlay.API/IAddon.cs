// Stand-in for the overlay host's API: the host program that brings it is not rebuilt here.
using System.Drawing;

namespace SCOverlay.API;

/// <summary>Was der Host an einem Addon aufruft.</summary>
public interface IAddon
{
    void Initialize(IAddonHost host);
    void Open();
    void Draw(Graphics g, Rectangle bounds);
    void Shutdown();
}
