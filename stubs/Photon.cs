/*
 * Stand-in for the Photon PUN network library: a view with its network ID, and the behaviour
 * base class that finds the view on its object. Nothing is sent over a network.
 */
namespace Photon.Pun
{
    public class PhotonView : UnityEngine.MonoBehaviour
    {
        public int ViewID { get; set; }
    }

    public class MonoBehaviourPun : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}
