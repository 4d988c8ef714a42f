/*
 * Runs the title menu: after a one-second wait it fades in three items, and Update then moves the
 * selection and starts the chosen action. The sprites array fixes the index order; Down raises the
 * index and it wraps modulo 3. Choosing index 0 or 2 stops input, spawns a fade-out object, dims
 * the items through FadeDeselected and then loads the next scene or the credits scene. Index 1
 * toggles the cGUI screen, and ToggleMenu flips input handling on each cGUI toggle.
 */
using UnityEngine;
using System.Collections;

public class menu : MonoBehaviour {

	public Sprite StartGame, Credits, Quit;
	
	private SpriteRenderer spStart;
	private SpriteRenderer spCredits;
	private SpriteRenderer spQuit;
		
	private Color colorClear = new Color(0f,0f,0f,0f);
	private Color colorNormal = new Color(0.6f,0.63f,0.6f,1f);
	private Color colorWhite = new Color(1f,1f,1f,1f);
	
	
		
	private SpriteRenderer[] sprites;
	private bool podeProcessarMenu;
	
	private int selectedItem;
	private int lastSelected;

	public GameObject fadeout;
	public GameObject fadeoutGame;
		
	void Start () {
		
						
		// Index order is 0 spStart, 1 spCredits (child Configure), 2 spQuit (child Credits);
		// selectedItem indexes this array.
		sprites = new SpriteRenderer[3];
		
		spStart = transform.FindChild("Start").GetComponent<SpriteRenderer>();
		spCredits = transform.FindChild("Configure").GetComponent<SpriteRenderer>();
		spQuit = transform.FindChild("Credits").GetComponent<SpriteRenderer>();
				
		sprites[0] = spStart;
		sprites[1] = spCredits;
		sprites[2] = spQuit;
		
		spStart.sprite = StartGame;
		
		spCredits.sprite = Credits;
		
		spQuit.sprite = Quit;
		
		
		spStart.enabled = false;
		spStart.color = colorClear;
		
		spCredits.enabled = false;
		spCredits.color = colorClear;
		
		spQuit.enabled = false;
		spQuit.color = colorClear;
		
		
		StartCoroutine(FadeInMenu());
		
		cGUI.OnGUIToggled += ToggleMenu;
	}
	
	void OnDestroy () {
		cGUI.OnGUIToggled -= ToggleMenu;
	}

	private IEnumerator FadeInMenu(){
		// WaitForSeconds uses scaled time, unlike the real-time fade that follows.
		yield return new WaitForSeconds(1f);
		// Selection starts on index 0, the item faded to white.
		lastSelected = 0;
		selectedItem = 0;
		float fadeTime = 1f;
		float startTime = Time.realtimeSinceStartup;	
		spStart.enabled = true;
		spCredits.enabled = true;
		spQuit.enabled = true;
		
		spStart.color = colorClear;
		spCredits.color = colorClear;
		spQuit.color = colorClear;
		
		float fadeEndTime = startTime + fadeTime;	
		while(Time.realtimeSinceStartup<fadeEndTime){
			float elapsedTime = Time.realtimeSinceStartup - startTime;
			float perc = elapsedTime/fadeTime;			
			spStart.color = Color.Lerp(colorClear,colorWhite, Tools.quadIn(perc));			
			spCredits.color = Color.Lerp(colorClear,colorNormal, Tools.quadIn(perc));			
			spQuit.color = Color.Lerp(colorClear,colorNormal, Tools.quadIn(perc));			
			yield return null;
		}
		
		
		
		// Input is accepted only after the fade-in finishes.
		podeProcessarMenu = true;
	}
	
	void Update () {
		if(!podeProcessarMenu){
			return;
		}
		if(cInput.GetKeyDown("Down")){
			// Down wraps 2 to (2+1)%3 = 0, and Up wraps 0 to (0-1+3)%3 = 2.
			selectedItem = (selectedItem+1)%3;
			
			DPSoundManager.instance.PlaySoundSet("menu",0.5f);
		}
		if(cInput.GetKeyDown("Up")){
			selectedItem = (selectedItem-1+3)%3;
			DPSoundManager.instance.PlaySoundSet("menu",0.5f);
		}
		if(cInput.GetKeyDown("Jump")||Input.GetKeyDown(KeyCode.Return)){
			DPSoundManager.instance.PlaySoundSet("menu2",0.5f);
			if(selectedItem == 2){
				// Clearing the flag before the scene change stops a second press from starting
				// another fade and load.
				podeProcessarMenu = false;
				StartCoroutine(ShowCredits());
			}else if(selectedItem == 1){
				//mostrar configuração
				StartCoroutine(Configure());
				
			}else if(selectedItem == 0){
				//vai para o jogo
				podeProcessarMenu = false;
				StartCoroutine(GameStart());
			}
			Debug.Log("botao: "+sprites[selectedItem].gameObject.name);
		}
		
		if(lastSelected != selectedItem){
			StartCoroutine(FadeItem(sprites[selectedItem],sprites[lastSelected]));
			lastSelected = selectedItem;
		}
		
		
		
	}
	
	private IEnumerator FadeItem(SpriteRenderer fadeIn,SpriteRenderer fadeOut){
		float fadeTime = 0.3f;
		float startTime = Time.realtimeSinceStartup;
		
		Color ColorfadeIn = fadeIn.color;
		Color ColorfadeOut = fadeOut.color;
		
		
		
		float fadeEndTime = startTime + fadeTime;	
		while(Time.realtimeSinceStartup<fadeEndTime){
			float elapsedTime = Time.realtimeSinceStartup - startTime;
			float perc = elapsedTime/fadeTime;			
			
			fadeIn.color = Color.Lerp(ColorfadeIn,colorWhite, Tools.quadIn(perc));
			fadeOut.color = Color.Lerp(ColorfadeOut,colorNormal, Tools.quadIn(perc));				
			
			yield return null;
		}
		
		fadeIn.color = colorWhite;
		fadeOut.color = colorNormal;
		
	}
	
	
	/// <summary>
	/// Over 2 real seconds the unselected items fade to clear, while the selected one keeps its
	/// colour until halfway and then fades over the last second. For example, at perc 0.75 it is
	/// lerped with quadIn(2*(0.75-0.5)) = quadIn(0.5). Starting colours are captured once, before
	/// the loop.
	/// </summary>
	private IEnumerator FadeDeselected(){		
		float fadeTime = 2f;
		float startTime = Time.realtimeSinceStartup;
		
		Color[] cores = new Color[3];
		for(int i=0;i<3;i++){
			cores[i] = sprites[i].color;
		}
		
				
		float fadeEndTime = startTime + fadeTime;
		while(Time.realtimeSinceStartup<fadeEndTime){
			float elapsedTime = Time.realtimeSinceStartup - startTime;
			float perc = elapsedTime/fadeTime;			
			
			for(int i=0;i<3;i++){
				if(i!=selectedItem){
					sprites[i].color = Color.Lerp(cores[i],colorClear, Tools.quadIn(perc));
				}else{
					if(perc >= 0.5f){
						sprites[i].color = Color.Lerp(cores[i],colorClear, Tools.quadIn(2f*(perc-0.5f)));
					}
				}
			}
			
			yield return null;
		}
		
		
	}
	
	private IEnumerator GameStart(){
		// Uses fadeoutGame when it is assigned and falls back to fadeout otherwise.
		Instantiate(fadeoutGame==null?fadeout:fadeoutGame);
		// Waiting on the nested coroutine delays the load until the dimming ends; the scene loaded
		// is the one after the current build index.
		yield return StartCoroutine(FadeDeselected());		
		Application.LoadLevel(Application.loadedLevel+1);
	}
	
	private IEnumerator Configure(){
		cGUI.ToggleGUI();

		yield return null;
	}
	
	/// <summary>
	/// Flips input handling, so one cGUI toggle stops this menu and the next toggle restarts it.
	/// </summary>
	private void ToggleMenu(){
		podeProcessarMenu = !podeProcessarMenu;
	}
	
	private IEnumerator ShowCredits(){
		Instantiate(fadeout);
		yield return StartCoroutine(FadeDeselected());
		Application.LoadLevel("credits");
	}
}
