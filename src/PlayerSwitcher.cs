/*
 * Sets up a character as the player or a bot. As player it destroys the Bot, NavMeshAgent and
 * CharacterController, puts active descendants on the Player layer and enables PlayerController.
 * Otherwise it destroys PlayerController, uses the Bot layer and enables Bot. Start falls back to
 * bot unless IsPlayer was called first.
 */
using UnityEngine;
using UnityEngine.AI;

public class PlayerSwitcher : MonoBehaviour
{
    public bool isPlayer;
    public bool isInited = false;

    public void IsPlayer(bool isPlayer)
    {
        this.isPlayer = isPlayer;
        if (isPlayer)
        {
            // Destroy takes effect at the end of the frame, so the components remain until then.
            Destroy(GetComponent<Bot>());
            Destroy(GetComponent<NavMeshAgent>());
            Destroy(GetComponent<CharacterController>());
            var childs = GetComponentsInChildren<Transform>();
            int layer = LayerMask.NameToLayer("Player");
            foreach (var child in childs)
            {
                child.gameObject.layer = layer;
            }

            gameObject.tag = "Player";

            GetComponent<PlayerController>().enabled = true;
        }
        else
        {
            Destroy(GetComponent<PlayerController>());
            var childs = GetComponentsInChildren<Transform>();
            int layer = LayerMask.NameToLayer("Bot");
            foreach (var child in childs)
            {
                child.gameObject.layer = layer;
            }

            gameObject.tag = "Bot";
            GetComponent<Bot>().enabled = true;
        }

        isInited = true;
    }

    private void Start()
    {
        if (!isInited)
        {
            IsPlayer(false);
        }
    }
}
