using UnityEngine;
using System;
using System.Runtime.InteropServices;
using Nito;

/// <summary>
/// Paint surface: mouse strokes are drawn into a TextureWidth x TextureHeight texture shown on a
/// quad, mirrored into two pixel masks, and queued so they can be erased later in the order they
/// were drawn.
/// </summary>
[RequireComponent(typeof(DPEntity), typeof(MeshFilter), typeof(MeshRenderer))]
[ExecuteInEditMode]
[AddComponentMenu("DP2/Mouse Paint")]
public class MousePaint : MonoBehaviour {
	#region Paint Stroke Functions (Native - Java)
	/// <summary>
	/// The native drawing entry points are declared here, but the painting below goes through
	/// Tools.DrawFillCircle and Tools.DrawFillRectangle.
	/// </summary>
	[DllImport("davisan", EntryPoint="DrawCircle")]
	private static extern void DrawCircle(IntPtr texture, int width, int height, int x, int y, int radius, uint color);
	
	[DllImport("davisan", EntryPoint="LockTexture")]
	private static extern void LockTexture(IntPtr texture);

	[DllImport("davisan", EntryPoint="UnlockTexture")]
	private static extern void UnlockTexture(IntPtr texture);
	
	[DllImport("davisan", EntryPoint="DrawCircleFast")]
	private static extern void DrawCircleFast(IntPtr texture, int width, int height, int x, int y, int radius, uint color);

	[DllImport("davisan", EntryPoint="DrawRectangleFast")]
	private static extern void DrawRectangleFast(IntPtr texture, int width, int height, int x, int y, int rectWidth, int rectHeight, uint color);
	
	[DllImport("davisan", EntryPoint="DrawRectangle")]
	private static extern void DrawRectangle(IntPtr texture, int width, int height, int x, int y, int rectWidth, int rectHeight, uint color);
	#endregion

	public int TextureWidth = 128;
	public int TextureHeight = 128;
	/// <summary>
	/// Radius in texture pixels of each painted circle, and also of each circle cleared when a
	/// stroke is erased.
	/// </summary>
	public int DrawRadius = 8;	
	public Color DrawColor = Color.red;	
	// This pointer is only used when the OpenGL backend is present. Otherwise it's unused.
	private IntPtr paintTexturePtr;
	// Variável para dizer se dá para desenhar ou
	// não.
	private bool PodeDesenhar=true;
	// Esse bool diz se o remove time vai redesenhar todoa
	// a imagem a cada frame ou não.
	public bool Redesenha=true;
	
	// Vai andar pra frente no fila dos desenhos, a cada tempo
	// em segundos que está nessa variável.
	public float RemoveTime=0.011111111f;
	
	// Número de pixels entre cada interpolação. Só da para ser inteiro!
	public int DistanceToInterpolate=4;
	// Fila para guardar as últimas posições do mouse que foram
	// feitas na imagem.
	private Deque<Vector3> mousePositions=new Deque<Vector3>();
	
	// Tamanho mínimo de queue para fazer o remove da imagem
	// caso o jogador apenas segure .
	public int MaxSizeToStartRemove=50;
	
	// Faz as posições dos mouses começarem a remover sozinho
	// depois de tantos segundos sem mexer no mouse.
	public float StartRemoveTime = 2.0f;
	
	// Deixa em true para poder pintar.
	public bool PodePintar=true;
	
	protected Texture2D paintTexture;
	
	protected PixelMask mask;
	
	protected PixelMask mask2;
		
	// Usado em outros códigos para swapar cores/texturas
	// na pintura.
	public bool UseNormalMap;
	public Texture2D normalMap;
	
	// Array de cores para desenhar a textura, sendo o tamanho referente
	// à largura vezes a altura da textura. Os valores nele são RGBA.
	private Color32[] paintData;

	// The mesh where the paint will appear
	Mesh mesh;

	// Sprite que define onde vai ser desenhado a imagem por cima.
	public SpriteRenderer mira;
	public bool StartRemove=false;
	/// <summary>
	/// countclick goes up on every mouse release, and currentclick takes its value on every press.
	/// So while the button stays down after a press in the same frame, they are equal and the
	/// stroke is joined to the last queued point.
	/// </summary>
	int countclick=0;
	int currentclick=0;
	private float dequeTimer=0;
	private bool podeRemover =false;
	private bool EntrouUmaVez =false;
	public bool StartRemoveWithTime=false;
	private float StartRemoveTimer=0.0f;
	public Camera CameraPixelart;
	public Camera RenderCamera;
	public Transform TargetCamMeshPosition;
	public bool UseRT = true;
	private bool modificada=false;
	

	
	public delegate void PaintEvent();
 	public event PaintEvent OnMouseEnter;
 	public event PaintEvent OnMouseExit;
 	public event PaintEvent OnMouseStartPaint;
 	public event PaintEvent OnMouseEndPaint;
 	public event PaintEvent OnPaintRemoveStart;
 	public event PaintEvent OnPaintRemoveEnd;

 	
	public Texture2D GetPaintTexture(){
		return paintTexture;
	}
	
	public PixelMask GetMask(){
		return mask2;
	}

	public Mesh GetMesh(){
		return mesh;
	}
	
	// Funções diretamente do DPBehavior!!!
	private void EnableMousePaint(){
		PodeDesenhar=true;
	}
	
	private void DisableMousePaint(){
		PodeDesenhar=false;
	}
	
	// In the beginning, create the texture and a single quad that will show the paints.
	void Awake () 
	{
		BaseBehavior.AddListener(this.gameObject, "EnableMousePaint");
		BaseBehavior.AddListener(this.gameObject, "DisableMousePaint");
		// Create the texture
		paintTexture = new Texture2D(TextureWidth, TextureHeight, TextureFormat.RGBA32, false);
		// Point filtering keeps the pixel art hard-edged when the quad is scaled.
		paintTexture.filterMode=FilterMode.Point;

		// Set the background to transparent
		int numPixels = TextureWidth * TextureHeight;
		// Every pixel starts fully transparent, so only painted circles show on the quad.
		paintData=new Color32[numPixels];
		for (int i = 0; i < numPixels; ++i)
		{
			paintData[i] = new Color32(0,0,0,0);
		}
		paintTexture.SetPixels32(paintData);
		
		// Apply uploads the cleared pixels to the GPU. Without it the texture would show whatever
		// it held when it was created.
		paintTexture.Apply(false);
		// Get a pointer to the underlying texture in the native OpenGL backend in case the user wants to issue draw calls directly.
		paintTexturePtr = paintTexture.GetNativeTexturePtr();
		
		MeshRenderer mr= GetComponent<MeshRenderer>();
		
		
		if(UseNormalMap){
			// Shader.Find returns null if the shader is not included in the build, and the
			// material would then fail to be created.
			mr.sharedMaterial = new Material(Shader.Find("DP/Cutout/Bumped Specular"));
			mr.sharedMaterial.mainTexture = paintTexture;
			if(normalMap!=null){
				mr.sharedMaterial.SetTexture("_BumpMap", normalMap);
			}
		}else{
			mr.sharedMaterial = new Material(Shader.Find("DP/UnlitTransparentColor"));
			mr.sharedMaterial.mainTexture=paintTexture;
		}
		
		MeshFilter mf = GetComponent<MeshFilter>();
		mesh = new Mesh();
		mf.sharedMesh = mesh;
		SetupMesh();
	}

	// Para tirar colisão com pareces e chão do jogador.
	public void Start(){
		// mask is given to this object's DPEntity for collision. mask2 is a separate copy that
		// GetMask hands out, so other entities collide with the same paint.
		GetComponent<DPEntity>().mask=mask=new PixelMask(paintTexture, 0, 0);
		mask2=new PixelMask(paintTexture, 0, 0);
	}

	private uint ColorToUInt(Color32 color)
	{
		// Packs the colour as ARGB with alpha in the top byte; for example opaque red
		// (255,0,0,255) gives 0xFFFF0000.
		return (((uint)color.a) << 24) | (((uint)color.r) << 16) | (((uint)color.g) << 8) | (((uint)color.b));
	}
	
	// Função que desenha
	public virtual void DoPaint(Vector3 pos)
	{	
		// The texture and both masks must get the same circle, otherwise what is drawn and what
		// collides will differ.
		Tools.DrawFillCircle(paintTexture, (int)pos.x,(int)pos.y,DrawRadius,DrawColor);	
		Tools.DrawFillCircle(mask, (int)pos.x,(int)pos.y,DrawRadius,DrawColor);
		Tools.DrawFillCircle(mask2, (int)pos.x,(int)pos.y,DrawRadius,DrawColor);
	}
	
	// Adiciona posições na fila das posições
	void AdicionaMousePos(Vector3 pos){
		// Z is flattened so that two points differing only in depth count as duplicates.
		Vector3 AddPos=new Vector3(pos.x,pos.y,0);
		if(mousePositions.Count>0){
			// Only consecutive duplicates are skipped, so holding the mouse still adds no entries.
			// The same point can still appear twice if something else was added in between.
			if(mousePositions.PeekFromBack()!=AddPos){
				mousePositions.AddToBack(AddPos);
			}
		}else{
			mousePositions.AddToBack(AddPos);
		}
	}
	
	
	
	// Remove os desenhos vendo as posições da pilha.
	void RemoveMousePos(){
		if(OnPaintRemoveStart!=null){
			OnPaintRemoveStart();
		}
		// Once more than MaxSizeToStartRemove points are queued, erasing starts even while the
		// button is still held.
		if(!podeRemover && mousePositions.Count > MaxSizeToStartRemove){
			podeRemover=true;
			dequeTimer=0;
		}
		if(!podeRemover && mousePositions.Count>0 && Input.GetMouseButtonUp(0)){
			podeRemover=true;
			dequeTimer=0;
		}
		
		if(podeRemover){
			dequeTimer+=Time.deltaTime;
			// One queued point is erased every RemoveTime seconds, and several per frame if the
			// frame was long. For example, a 0.05 s frame with RemoveTime 0.0111 erases 4 points
			// and keeps about 0.0056 s for the next frame.
			while (dequeTimer>RemoveTime){
				dequeTimer-=RemoveTime;
				Vector3 paintPos = mousePositions.RemoveFromFront();
				Color oldc=DrawColor;
				// DrawColor is swapped to clear just for this call so that DoPaint erases, then
				// restored. Overrides of DoPaint therefore see clear for the duration of the call.
				DrawColor=Color.clear;
				DoPaint(paintPos);
				DrawColor=oldc;
				// Erasing one circle can cut into circles that are still queued, so all remaining
				// points are painted again. This costs one DoPaint per queued point for each point
				// removed.
				if(Redesenha && mousePositions.Count>0){
					for(int i=0;i<mousePositions.Count;i++){
						paintPos = mousePositions.Get(i);
						DoPaint(paintPos);
	
					}
				}
				modificada=true;
				// Stops erasing and fires the end event once the queue is empty. Without the
				// break, the next loop iteration would try to remove from an empty deque.
				if(mousePositions.Count<1){
					podeRemover=false;
					if(OnPaintRemoveEnd!=null){
						OnPaintRemoveEnd();
					}
					break;
				}
			}
		}
	}
	
	void InterpolaMousePositions(Vector3 pos){
		if(mousePositions.Count>0){
			Vector3 dir=pos-mousePositions.PeekFromBack();
			Vector3 oldpos=mousePositions.PeekFromBack();
			// This is integer division on the truncated length. For example, a gap of 13 px with
			// DistanceToInterpolate 4 gives 3 steps at t = 0, 4/13 and 8/13. The endpoint itself
			// is painted by the caller.
			int distpixel=(int)dir.magnitude / DistanceToInterpolate;
			for (int i=0;i <distpixel;i++){
				// The step at i = 0 lands on the previous point again, and AdicionaMousePos does
				// not queue it twice.
				Vector3 paintPos =  Vector3.Lerp(oldpos, pos,  (i*( DistanceToInterpolate / dir.magnitude)) );
				
				DoPaint(paintPos);
				AdicionaMousePos(paintPos);
			}
		}
	}
	
	
	// In the update, if the user has pressed the mouse button, paint into the paint texture.
	public void Update () {
		// Caso não possa desenhar .
		if(!PodeDesenhar){
			if(mira!=null){
				mira.color=Color.clear;
			}
			return;
		}
		Vector3 mousepos=MousePos();
		
		// Calcula a posição da mira e até mesmo manda a mensagem caso
		// o mouse tenha entrado na surface de desenho.
		if(mira!=null){
			
			mira.transform.position=new Vector3(mousepos.x,mousepos.y,0);
			Vector3 pos3d = mousepos - new Vector3(transform.position.x,transform.position.y,0);
			// Inside test against the texture bounds, measured from the object's position. The
			// last column and row are excluded.
			if(pos3d.x>=0 && pos3d.y>=0 && pos3d.x <TextureWidth-1 && pos3d.y <TextureHeight-1){
				if(!EntrouUmaVez){
					EntrouUmaVez=true;

					if(OnMouseEnter!=null){
						OnMouseEnter();
					}
					mira.color =Color.white;	
				}
			}else{
				if(EntrouUmaVez){
					if(OnMouseExit!=null){
						OnMouseExit();
					}
				}
				EntrouUmaVez =false;
				mira.color=Color.clear;
			}
		}
		
		// Caso o mouse tenha clicado.
		if (Input.GetMouseButton(0))
		{	
			// posição do desenho na surface do plano.
			Vector3 pos3d = mousepos- new Vector3(transform.position.x,transform.position.y,0);
			if(pos3d.x>=0 && pos3d.y>=0 && pos3d.x <TextureWidth-1 && pos3d.y <TextureHeight-1)
			{
				Debug.Log(""+pos3d);
				if(OnMouseStartPaint!=null){
					OnMouseStartPaint();
				}
				modificada=true;
				if(mask!=null){
					// Caso o valor do número do click seja igual ao click atual ,
					// checa a quantidade e quantidade de interpolações para tornar
					// o provavel em menor quantidade de cálculos.
					if (currentclick==countclick){
						// Fills the gap from the previous point only while the current press
						// continues. The first frame of a new press jumps, because countclick was
						// not yet copied into currentclick.
						InterpolaMousePositions(pos3d);
					}
					DoPaint(pos3d);
					AdicionaMousePos(pos3d);
				}
			}
		}
		
		// Checa os clicks em tempos diferentes para saber quantos clickes
		// estão em fila.
		if (Input.GetMouseButtonDown(0)){
			// This runs after painting, so on the press frame the old currentclick is still used.
			currentclick=countclick;
		}
		if(Input.GetMouseButtonUp(0)){
			countclick++;
			if(OnMouseEndPaint!=null){
				OnMouseEndPaint();
			}
		}
		
		// Caso esteja ativado a remoção do desenho com passar o timer, faça isso.
		if(StartRemoveWithTime){
			// The delay timer restarts every time the queue empties. Erasing then begins
			// StartRemoveTime seconds after drawing first leaves points queued.
			if(mousePositions.Count<1){
				StartRemoveTimer=0f;
			}else{
				StartRemoveTimer+=Time.deltaTime;
				if(StartRemoveTimer>StartRemoveTime){
					RemoveMousePos();
				}
			}
		}
		// StartRemove possa forçar a remoção do desenho da tela.
		if(StartRemove){
			RemoveMousePos();
		}
	}
		
	public Vector3 MousePos ()
	{
		Ray ray;
		if(UseRT){
			// With UseRT the ray comes from the camera that shows the render texture. The hit
			// point is then mapped into pixel-art camera space below.
			ray=RenderCamera.ScreenPointToRay(Input.mousePosition);
		}else
			ray=CameraPixelart.ScreenPointToRay(Input.mousePosition);
		Vector3 pos3d=new Vector3(0,0,0);
		Plane plane = new Plane(Vector3.forward,Vector3.zero);
		float distance=0.0f;
		// If the ray is parallel to the plane, Raycast will return false.
		if (plane.Raycast(ray, out distance)){
			pos3d=ray.GetPoint(distance);
		}
		if(UseRT){
			
			Vector3 posicao = RenderCamera.transform.position;
			posicao.z=0f;
			Vector3 posPixelart = CameraPixelart.transform.position;
			posPixelart.z=0f;
			// Ratio of orthographic sizes. For example, 90 / 360 = 0.25, so 40 units from the
			// RenderCamera becomes 10 units from the CameraPixelart.
			float escala = CameraPixelart.orthographicSize/RenderCamera.orthographicSize;
			pos3d=(((pos3d-posicao) * escala) + posPixelart);
		}
		return pos3d;
	}

	// late update for modify dpEntity
	public void LateUpdate () {
		// After any paint change, the rectangle covered by the Player entity is cleared in the
		// texture and both masks, so paint never overlaps the player's hitbox.
		if(modificada){
			DPEntity dp=DPEngine.GetInstance("Player");
			Tools.DrawFillRectangle(paintTexture, (int)(dp.transform.position.x-this.transform.position.x-dp.originX), (int)(dp.transform.position.y-this.transform.position.y-dp.originY), dp.width, dp.height, Color.clear);
			// Apply is called only here, once per modified frame, so painting during Update
			// reaches the GPU here, after the player area has been cleared.
			paintTexture.Apply(false);
			Tools.DrawFillRectangle(mask, (int)(dp.transform.position.x-this.transform.position.x-dp.originX), (int)(dp.transform.position.y-this.transform.position.y-dp.originY), dp.width, dp.height, Color.clear);
			Tools.DrawFillRectangle(mask2, (int)(dp.transform.position.x-this.transform.position.x-dp.originX), (int)(dp.transform.position.y-this.transform.position.y-dp.originY), dp.width, dp.height, Color.clear);
			modificada=false;
		}		
	}	
	
	void SetupMesh ()
	{
		float z=0.0f;
		Vector3[] vertices = new Vector3[4]
		{
			new Vector3(0, 0, z),
			new Vector3(TextureWidth, 0, z),
			new Vector3(0, TextureHeight, z),
			new Vector3(TextureWidth, TextureHeight, z)
		};
		
		
		
		// Two triangles wound clockwise as seen from -Z, so the quad faces the camera looking down
		// +Z.
		int[] tri = new int[6] { 0, 2, 1, 2, 3, 1 };

		Vector3 forward = -Vector3.forward;
		Vector3[] normals = new Vector3[4] { forward, forward, forward, forward };

		Vector2[] uv = new Vector2[4]
		{
			new Vector2(0, 0),
			new Vector2(1, 0),
			new Vector2(0, 1),
			new Vector2(1, 1)
		};
		
		// Tangents follow the u axis (+X), and w -1 gives the bitangent along v (+Y) for the -Z normal.
		Vector4[] tangents = new Vector4[4] { new Vector4(1, 0, 0, -1), new Vector4(1, 0, 0, -1), new Vector4(1, 0, 0, -1), new Vector4(1, 0, 0, -1) };

		mesh.vertices = vertices; mesh.normals = normals; mesh.tangents = tangents;
		mesh.uv = uv;
		mesh.triangles = tri;

	}
}
