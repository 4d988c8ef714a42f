using UnityEngine;

public class OrdenaPelaProfundidade : MonoBehaviour {

    private DPEntity dpe;
    
    private SpriteRenderer sp;


    // Use this for initialization
    void Start()
    {
        sp = GetComponent<SpriteRenderer>();

        dpe = GetComponent<DPEntity>();

        if(dpe == null && transform.parent != null) {
            dpe = transform.parent.GetComponent<DPEntity>();
        }

	}
	
	// Update is called once per frame
	void Update () {
        // Lower bottoms draw in front: a bottom of 120 gives order -120. The DPEntity may come
        // from the parent.
        sp.sortingOrder = (int)(-dpe.bottom);
	}
}
