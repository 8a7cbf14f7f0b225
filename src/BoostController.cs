using UnityEngine;

/// <summary>
/// An arrow booster. Touching it hands the player to Player.ArrowBoost, pointed the way the arrow
/// points: "up" 0 degrees, "up-left" 45, "up-right" -45.
/// </summary>
public class BoostController : MonoBehaviour
{
    public string Direction = "up";
    // End: this arrow ends the boost. Single: a lone arrow, which gives the bigger push.
    public bool End;
    public bool Single;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.gameObject.CompareTag("Player")) return;
        if (collision.usedByEffector) return;

        Player player = collision.gameObject.GetComponent<Player>();
        if (player == null) return;

        float angle;
        switch (Direction)
        {
            case "up": angle = 0f; break;
            case "up-left": angle = 45f; break;
            case "up-right": angle = -45f; break;
            default: angle = transform.eulerAngles.z; break;
        }
        // Within a chain, an arrow pointing another way than the player is heading is a turn, so
        // the player is moved onto it first.
        bool turn = player.IsArrowBoosting && Mathf.Abs(Mathf.DeltaAngle(player.transform.eulerAngles.z, angle)) > 1f;
        player.ArrowBoost(angle, transform.position, End, turn, Single, false, false);
    }
}
