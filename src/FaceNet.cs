using UnboundLib;
using UnboundLib.Networking;

namespace Customizations;

// Sends a face's extras to the other players, keyed by the face's numeric signature, so
// every copy of that face on their side picks them up.
internal static class FaceNet
{
    public static void Send(PlayerFace face)
    {
        if (face == null) return;
        // Untouched extras are sent too, so a face reset to its defaults is reset for the receivers.
        var e = FaceStore.Get(face) ?? new FaceExtras();
        NetworkingManager.RPC_Others(typeof(FaceNet), nameof(RPCA_Extras), FaceStore.Signature(face), e.Serialize());
    }

    [UnboundRPC]
    private static void RPCA_Extras(string signature, string data)
    {
        var e = FaceExtras.Parse(data);
        if (e == null) return;
        // Registered so that faces created later with this signature get the extras through the
        // CreateFace postfix.
        FaceStore.Register(signature, e);
        FaceApply.ReapplyMatching(signature, e);
    }
}
