using UnityEngine;
using System.Collections;

public class WalkParticlesTopDown : MonoBehaviour {
	
	
	private PlatformController pc;
	public GameObject WalkParticlePrefab;
	
	private bool enableEmission;
	
	float Tempo =0.3f;
	// Use this for initialization
	void Start () {
		
		pc=GetComponent<PlatformController>();

		StartCoroutine(Emite());
	}
	
	// Update is called once per frame
	void Update () {
		if(pc.enabled){
			if(Mathf.Abs(pc.Velocity.x) > 0.3f){
				enableEmission=true;
				return;
			}
		}
		
		enableEmission=false;
		}
		
	
	IEnumerator Emite(){
		
		while(true){
			if(enableEmission){
				
				// Computes an offset sideways to the movement, scaled between -3 and 4, every 0.3
				// s while moving. The result is not used to place any particle.
				Vector2 playerVel=new Vector2(-pc.Velocity.x,-pc.Velocity.y);
				Vector2 desloc= new Vector2(-playerVel.y,playerVel.x);
				desloc=desloc.normalized*Random.Range(-3f,4f);
				playerVel+=desloc;
			}
			yield return new WaitForSeconds(Tempo);
		}
	}
}
