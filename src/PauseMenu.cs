/*
 * Shows a four-item pause menu over a frozen game and fades it in and out using real time. Escape
 * or a call to EnterPauseGameOver runs OnPause. OnPause zeroes Time.timeScale, fades the sprites
 * in, and only then sets podeProcessarMenu so that Update starts calling ProcessMenu. ProcessMenu
 * moves the selection through the sprites array, fades the highlight with FadeItem and runs the
 * chosen action. Leaving through OnUnpause or ReloadLevel clears podeProcessarMenu first and
 * restores timeScale last. Subscribers are notified before the fade-in, on every fade frame with
 * the progress, and after the fade-out.
 */
using UnityEngine;
using System.Collections;

public class PauseMenu : MonoBehaviour {

	public Sprite Resume, Restart, Configure, Quit;
	public delegate void PauseEffectFunction();
	/// <summary>
	/// Receives the fade progress, which is elapsed real time divided by 0.3 seconds; for example,
	/// 0.5 after 0.15 seconds.
	/// </summary>
	public delegate void PauseEffectFunctionParam(float perc);
	
	/// <summary>
	/// OnPauseEffects fires once before the pause fade-in starts, and OnUnpauseEffects fires once
	/// after the unpause fade-out ends, just before time resumes.
	/// </summary>
	public event PauseEffectFunction OnPauseEffects;
	public event PauseEffectFunction OnUnpauseEffects;
	public event PauseEffectFunctionParam OnUnpauseProcessing;
	public event PauseEffectFunctionParam OnPauseProcessing;
	
	private SpriteRenderer spResume;
	private SpriteRenderer spRestart;
	private SpriteRenderer spConfigure;
	private SpriteRenderer spQuit;
	
	private Color colorClear = new Color(0f,0f,0f,0f);
	private Color colorNormal = new Color(0.3f,0.3f,0.3f,1f);
		
	/// <summary>
	/// Colour given to the Resume item in game-over mode, where it cannot be chosen.
	/// </summary>
	private Color colorDisabled = new Color(0.05f,0.05f,0.05f,1f);
	private Color colorWhite = new Color(1f,1f,1f,1f);
		
	/// <summary>
	/// Indexed by selectedItem: 0 Quit, 1 Configure, 2 Restart, 3 Resume, so Resume is the top
	/// index and game-over mode cycles only through 0 to 2.
	/// </summary>
	private SpriteRenderer[] sprites;
	/// <summary>
	/// True only while the menu may read input: it is set after the pause fade-in, cleared at the
	/// start of each exit fade and flipped by ToggleMenu.
	/// </summary>
	private bool podeProcessarMenu;
	private bool pause;
	/// <summary>
	/// True for a game-over pause, in which navigation skips Resume and Escape cannot close the
	/// menu.
	/// </summary>
	private bool disableContinue;
	
	private int selectedItem;
	/// <summary>
	/// Index highlighted before the latest input; ProcessMenu compares it with selectedItem to
	/// decide whether to start a highlight fade.
	/// </summary>
	private int lastSelected;
	
	
		
	
	void Start () {
		
		
		// Registers the two private entry points by method name with BaseBehavior;
		// EnterPauseGameOver has no caller inside this class.
		BaseBehavior.AddListener(gameObject, "EnterPauseGameOver");
		BaseBehavior.AddListener(gameObject, "ExitPause");
						
		sprites = new SpriteRenderer[4];
		
		spResume = transform.FindChild("Continue").GetComponent<SpriteRenderer>();
		spRestart = transform.FindChild("Restart").GetComponent<SpriteRenderer>();
		spConfigure = transform.FindChild("Configure").GetComponent<SpriteRenderer>();
		spQuit = transform.FindChild("Quit").GetComponent<SpriteRenderer>();
				
				
		// The array order sets navigation: Up raises the index, so in a normal pause Up from
		// Restart (2) reaches Resume (3).
		sprites[0] = spQuit;
		sprites[1] = spConfigure;
		sprites[2] = spRestart;
		sprites[3] = spResume;
		
		spResume.sprite = Resume;
		
		spRestart.sprite = Restart;
		
		spConfigure.sprite = Configure;
		
		spQuit.sprite = Quit;
		
		
		// All items start hidden and transparent until a pause fades them in.
		spResume.enabled = false;
		spResume.color = colorClear;
		
		spRestart.enabled = false;
		spRestart.color = colorClear;
		
		spQuit.enabled = false;
		spQuit.color = colorClear;
		
		spConfigure.enabled = false;
		spConfigure.color = colorClear;
		
		// When the cGUI screen is toggled, ToggleMenu flips podeProcessarMenu so this menu stops
		// or resumes reading input; OnDestroy removes the handler again.
		cGUI.OnGUIToggled += ToggleMenu; 
	}
	
	void OnDestroy () {
		cGUI.OnGUIToggled -= ToggleMenu;
	}
	
	
	
	void Update () {
		// The pause guard stops Escape from starting a second OnPause while the menu is up;
		// closing with Escape is handled in ProcessMenu.
		if(!pause){
			if(Input.GetKeyDown(KeyCode.Escape)){
				EnterPause();
			}
		}
		
		if(podeProcessarMenu){
			ProcessMenu();
		}
		
		
	}
	
	private void EnterPauseGameOver(){
		disableContinue = true;
		StartCoroutine(OnPause());
	}
	private void EnterPause(){
		disableContinue = false;
		StartCoroutine(OnPause());
	}
	
	/// <summary>
	/// StartCoroutine runs this synchronously up to the first yield, so pause and timeScale change
	/// in the same frame as the Escape press. That same press cannot also close the menu, because
	/// podeProcessarMenu stays false until the fade ends.
	/// </summary>
	private IEnumerator OnPause(){
		pause = true;
		float fadeTime = 0.3f;
		// Real time is used because timeScale is zero during the fade, so scaled time would not
		// advance.
		float startTime = Time.realtimeSinceStartup;
		
		Time.timeScale = 0f;
		
		// A game-over pause starts on Restart (2) and a normal pause on Resume (3); lastSelected
		// is set to the same value so no highlight fade starts.
		if(disableContinue){
			selectedItem = 2;
			lastSelected = 2;
		}else{
			lastSelected = 3;
			selectedItem = 3;
		}
		
		if(OnPauseEffects != null)
			OnPauseEffects();
		
		spResume.enabled = true;
		spQuit.enabled = true;
		spRestart.enabled = true;
		spConfigure.enabled = true;
		
		spResume.color = colorClear;
		spQuit.color = colorClear;
		spRestart.color = colorClear;
		spConfigure.color = colorClear;
		
		// Both branches fade for 0.3 seconds and differ only in their target colours: game-over
		// brightens Restart and dims Resume, while a normal pause brightens Resume.
		if(disableContinue){
			float fadeEndTime = startTime + fadeTime;
			while(Time.realtimeSinceStartup<fadeEndTime){
				float elapsedTime = Time.realtimeSinceStartup - startTime;
				float perc = elapsedTime/fadeTime;
				
				if(OnPauseProcessing != null)
					OnPauseProcessing(perc);
				
				spResume.color = Color.Lerp(colorClear,colorDisabled, Tools.quadIn(perc));			
				spQuit.color = Color.Lerp(colorClear,colorNormal, Tools.quadIn(perc));
				
				spRestart.color = Color.Lerp(colorClear,colorWhite, Tools.quadIn(perc));
				spConfigure.color = Color.Lerp(colorClear,colorNormal, Tools.quadIn(perc));
				
				yield return null;
			}
			// The loop stops before perc reaches 1, so the final colours are set exactly here.
			spResume.color = colorDisabled;
			spQuit.color = colorNormal;
			spRestart.color = colorWhite;
			spConfigure.color = colorNormal;
		}else{
			float fadeEndTime = startTime + fadeTime;
			while(Time.realtimeSinceStartup<fadeEndTime){
				float elapsedTime = Time.realtimeSinceStartup - startTime;
				float perc = elapsedTime/fadeTime;
				
				if(OnPauseProcessing != null)
					OnPauseProcessing(perc);
				
				spResume.color = Color.Lerp(colorClear,colorWhite, Tools.quadIn(perc));			
				spQuit.color = Color.Lerp(colorClear,colorNormal, Tools.quadIn(perc));
				
				spRestart.color = Color.Lerp(colorClear,colorNormal, Tools.quadIn(perc));
				spConfigure.color = Color.Lerp(colorClear,colorNormal, Tools.quadIn(perc));
				yield return null;
			}
			spResume.color = colorWhite;
			spQuit.color = colorNormal;
			spRestart.color = colorNormal;
			spConfigure.color = colorNormal;
		}
		
		
		podeProcessarMenu = true;
		
		
	}
	
	private void ExitPause(){
		StartCoroutine(OnUnpause());
	}
	
	private IEnumerator OnUnpause(){
		
		// Input stops before the fade-out so no new selection or action can start during it.
		podeProcessarMenu = false;
		float fadeTime = 0.3f;
		float startTime = Time.realtimeSinceStartup;
		
		// Fades from the current colours, which may still be partway through a FadeItem highlight.
		Color ColorspResume = spResume.color;
		Color ColorspQuit = spQuit.color;
		
		Color ColorspRestart = spRestart.color;
		Color ColorspConfigure = spConfigure.color;
	
		float fadeEndTime = startTime + fadeTime;	
		while(Time.realtimeSinceStartup<fadeEndTime){
			float elapsedTime = Time.realtimeSinceStartup - startTime;
			float perc = elapsedTime/fadeTime;
			
			if(OnUnpauseProcessing != null)
				OnUnpauseProcessing(perc);
			
			spResume.color = Color.Lerp(ColorspResume,colorClear, Tools.quadIn(perc));			
			spQuit.color = Color.Lerp(ColorspQuit,colorClear, Tools.quadIn(perc));
			
			spRestart.color = Color.Lerp(ColorspRestart,colorClear, Tools.quadIn(perc));
			spConfigure.color = Color.Lerp(ColorspConfigure,colorClear, Tools.quadIn(perc));
			
			
			yield return null;
		}
		
		spResume.color = colorClear;
		spQuit.color = colorClear;
		spRestart.color = colorClear;
		spConfigure.color = colorClear;
		
		spResume.enabled = false;
		spQuit.enabled = false;
		spRestart.enabled = false;
		spConfigure.enabled = false;
		
		if(OnUnpauseEffects != null)
			OnUnpauseEffects();
		
		// Time resumes and pause clears only after the fade, so Update cannot reopen the menu
		// during the fade-out.
		Time.timeScale = 1f;
		pause = false;
		
		
		
	}
	
	
	private void ProcessMenu(){
		if(!pause){
			return;
		}
		
		// The game-over menu cannot be left with Escape, as its Resume item is disabled.
		if(Input.GetKeyDown(KeyCode.Escape) && !disableContinue){
			ExitPause();
		}
		
		if(disableContinue){
			if(cInput.GetKeyDown("Up")){
				// Only three items are reachable: Up from 2 gives (2+1)%3 = 0 (Quit), and Down
				// from 0 gives (0-1+3)%3 = 2, so Resume (3) is never selected.
				selectedItem = (selectedItem+1)%3;
			
				DPSoundManager.instance.PlaySoundSet("menu",0.5f);
			}
			if(cInput.GetKeyDown("Down")){
				selectedItem = (selectedItem-1+3)%3;
				DPSoundManager.instance.PlaySoundSet("menu",0.5f);
			}
		}else{
			if(cInput.GetKeyDown("Up")){
				// Adding 4 before the modulo keeps the Down result non-negative: (0-1+4)%4 = 3.
				selectedItem = (selectedItem+1)%4;
			
				DPSoundManager.instance.PlaySoundSet("menu",0.5f);
			}
			if(cInput.GetKeyDown("Down")){
				selectedItem = (selectedItem-1+4)%4;
				DPSoundManager.instance.PlaySoundSet("menu",0.5f);
			}
			
		}
		
		if(Input.GetKeyDown(KeyCode.Return)||cInput.GetKeyDown("Jump")){
			DPSoundManager.instance.PlaySoundSet("menu2",0.5f);
			if(selectedItem == 3){
				ExitPause();
			}else if(selectedItem == 2){
				StartCoroutine(ReloadLevel());
			}else if(selectedItem == 1){
				//mostrar configuração
				StartCoroutine(ConfigureControls());
				
			}else if(selectedItem == 0){
				//quit
				StartCoroutine(Menu());
			}
			Debug.Log("botao: "+sprites[selectedItem].gameObject.name);
		}
		
		// A fade starts on every selection change, and each new fade begins from whatever colour
		// an earlier fade left.
		if(lastSelected != selectedItem){
			StartCoroutine(FadeItem(sprites[selectedItem],sprites[lastSelected]));
			lastSelected = selectedItem;
		}
		
		
		
	}
	
	
	IEnumerator Menu(){
		// timeScale is reset first because it is global and would otherwise stay at zero in the
		// loaded scene.
		Time.timeScale = 1f;
		Application.LoadLevel("menu");		
		yield return null;
	}
	
	IEnumerator ConfigureControls(){
		cGUI.ToggleGUI();
		yield return null;
	}
	
	/// <summary>
	/// Repeats the OnUnpause fade-out without its events, then switches off the screen effects and
	/// blur through messages before reloading the current scene with time running.
	/// </summary>
	IEnumerator  ReloadLevel(){
		podeProcessarMenu = false;
		float fadeTime = 0.3f;
		float startTime = Time.realtimeSinceStartup;
		
		Color ColorspResume = spResume.color;
		Color ColorspQuit = spQuit.color;
		
		Color ColorspRestart = spRestart.color;
		Color ColorspConfigure = spConfigure.color;
		
		
		float fadeEndTime = startTime + fadeTime;	
		while(Time.realtimeSinceStartup<fadeEndTime){
			float elapsedTime = Time.realtimeSinceStartup - startTime;
			float perc = elapsedTime/fadeTime;			
			spResume.color = Color.Lerp(ColorspResume,colorClear, Tools.quadIn(perc));			
			spQuit.color = Color.Lerp(ColorspQuit,colorClear, Tools.quadIn(perc));
			
			spRestart.color = Color.Lerp(ColorspRestart,colorClear, Tools.quadIn(perc));
			spConfigure.color = Color.Lerp(ColorspConfigure,colorClear, Tools.quadIn(perc));
			
			
			yield return null;
		}
		
		spResume.color = colorClear;
		spQuit.color = colorClear;
		spRestart.color = colorClear;
		spConfigure.color = colorClear;
		
		spResume.enabled = false;
		spQuit.enabled = false;
		spRestart.enabled = false;
		spConfigure.enabled = false;
		
		BaseBehavior.MySendMessage("EnableScreenEffects",false,this);
		BaseBehavior.MySendMessage("BlurEnable",false,this);
		BaseBehavior.MySendMessage("BlurValue",0f,this);
		Time.timeScale = 1f;
		pause = false;
		
		Application.LoadLevel(Application.loadedLevel);
		
	}
	
	/// <summary>
	/// Moves the newly selected item to white and the previous one to the normal grey over 0.3 real
	/// seconds, starting from their current colours.
	/// </summary>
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
	/// Flips rather than sets, so each cGUI toggle reverses whether the menu reads input.
	/// </summary>
	private void ToggleMenu(){
		podeProcessarMenu = !podeProcessarMenu;
	}

	
		
}
