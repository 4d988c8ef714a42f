using UnityEngine;

public class UnstuckPlayer : MonoBehaviour {

    DPEntity dpe;

    private void Awake() {
        BaseBehavior.AddListener(gameObject, "FreezePlayer");
        BaseBehavior.AddListener(gameObject, "UnfreezePlayer");
    }

    private void FreezePlayer() {
        trava = true;
    }
    private void UnfreezePlayer() {
        trava = false;
    }

    void Start() {
        dpe = GetComponent<DPEntity>();
    }

    bool trava = false;

    /// <summary>
    /// Measures how far the body must move along +y, +x and -x to stop overlapping "level", and
    /// applies only the strictly shortest of the three. With no overlap or a tie, it does not move.
    /// This is skipped while frozen or rewinding.
    /// </summary>
    void LateUpdate() {
        if (trava || cInput.GetKey("Rewind")) return;

        float x = dpe.x;
        float y = dpe.y;
        int dx = 0, ddx = 0, dddx = 0;
        for (; dpe.Collide("level", x, y + dx) != null; dx++) ;
        for (; dpe.Collide("level", x + ddx, y) != null; ddx++) ;
        for (; dpe.Collide("level", x + dddx, y) != null; dddx--) ;

        if (Mathf.Abs(ddx) < Mathf.Abs(dddx) && Mathf.Abs(ddx) < Mathf.Abs(dx)) {
            dpe.x += ddx;
        }

        if (Mathf.Abs(dddx) < Mathf.Abs(ddx) && Mathf.Abs(dddx) < Mathf.Abs(dx)) {
            dpe.x += dddx;
        }

        if (Mathf.Abs(dx) < Mathf.Abs(ddx) && Mathf.Abs(dx) < Mathf.Abs(dddx)) {
            dpe.y += dx;
        }
    }

}
