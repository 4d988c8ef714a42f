/*
 * Turns the "Shoot" input into pooled arrows, tracking per-weapon fire rate, charge time,
 * ammunition and reloading, and raises a ShotArrow event for each outcome. Awake caches the bow
 * and arm transforms, builds pools for every weapon's normal and charged prefabs, and groups
 * ammunition configs by type. Update runs the same order every frame: read input, advance the
 * fire-rate timer, detect an empty clip, tick any reload, then fire when the release or hold
 * condition holds. Each arrow is configured through ArrowMovement.Reset, and every onShoot also
 * starts the Kick coroutine that pushes the gun and arm sprites back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShootArrowPress : MonoBehaviour {

	
	/// <summary>
	/// Indexed by currentArrowType; NextWeapon and PrevWeapon wrap within its length.
	/// </summary>
	public WeaponConfig[] Arrows;

    public delegate void ShotArrow( WeaponConfig config );    

	ArcoRotate ar;                                      // Script que controla a rotação entre a seta e a arma do player
	PlatformController pc;                              // Player

	int currentArrowType;

	Transform arcoPosition;                             // Referência para mexer na posição da arma
	Vector3 	arcoDefaultPosition;                    // Utilizado para saber a posição original da arma de primeira e usa-la como referência

	Transform 	bracoPosition;                          // Referência para mexer na posição do braço que segura a arma
	Vector3		bracoDefaultPosition;                   // Utilizado para saber a posição original do braço de primeira e usa-la como referência
	
	float startTime, endTime;
    bool pressed = false;
	float arrowTimer;                                   // Timer para controlar a velocidade com que o player atira flechas (velocidade de tiro a cada 1 segundo)
	bool canShoot = true;                               // Informa se o player já passou o delay mínimo para atirar

    public float offsetLength = 50;

    bool doReload = false;

    /// <summary>
    /// Weapons whose ammunition shares a type land in one list, so CollectAmmo gives a clip to each
    /// of them.
    /// </summary>
    Dictionary<AmmutionTypes, List<AmunitionConfig>> AmmunitionsByType = new Dictionary<AmmutionTypes, List<AmunitionConfig>>();

    public event ShotArrow onShootFail;
    public event ShotArrow onShoot;
    public event ShotArrow onShootCharged;
    public event ShotArrow onShootStartCharge;
    public event ShotArrow onReloadEnded;
    public event ShotArrow onReloadStarted;
    public event ShotArrow onReloadFail;
    public event ShotArrow onEmptyBullets;
    public event ShotArrow onChangeWeapon;
    /// <summary>
    /// Stays true until an empty clip is first seen, so the reload/empty events fire once instead
    /// of every frame; completing a reload or changing weapon sets it back to true.
    /// </summary>
    bool naoAcabouBalasAntes = true;

    GameObject ArrowContainer;

    /// <summary>
    /// Reused every shot to pass angle, strength and duration to DoShakeCamera without allocating.
    /// </summary>
    float[] CameraShakeVal = new float[3];

    void Awake()
    {
        // Registers the four message names whose handlers are defined near the end of this class.
        BaseBehavior.AddListener(gameObject, "FreezePlayer");
        BaseBehavior.AddListener(gameObject, "UnfreezePlayer");
        BaseBehavior.AddListener(gameObject, "EnableArrow");
        BaseBehavior.AddListener(gameObject, "DisableArrow");

        // cache de referências para o player e a arma
        pc = GetComponent<PlatformController>();
        ar = transform.FindChild("arco").GetComponent<ArcoRotate>();  
        
        // cahce das posições originais da arma, da flecha, e cria o pool de flechas para ela
        arcoPosition = transform.FindChild("arco/arcoArma");
        arcoDefaultPosition = arcoPosition.transform.localPosition;

        bracoPosition = transform.FindChild("arco/arcoSprite");
        bracoDefaultPosition = bracoPosition.transform.localPosition;

        foreach( WeaponConfig a in Arrows )
        {
            // Each weapon gets 100 pooled instances of both its normal and its charged arrow.
            ObjectPool.CreatePool(a.ArrowPrefab, 100);
            ObjectPool.CreatePool(a.ChargedArrowPrefab, 100);

            // Zeroed so no weapon starts partway through a reload.
            a.ammunition.ReloadTimer = 0;

            List<AmunitionConfig> tmpList;
            
            if( !AmmunitionsByType.ContainsKey(a.ammunition.type) )
            {
                tmpList = new List<AmunitionConfig>();
                AmmunitionsByType.Add(a.ammunition.type, tmpList);
            }
            else
            {
                tmpList = AmmunitionsByType[a.ammunition.type];
            }

            tmpList.Add(a.ammunition);
        }

        ArrowContainer = new GameObject("ArrowContainer");
        
        // Because onShoot is raised once per arrow, a weapon with several arrows starts that many
        // kick coroutines per trigger.
        onShoot += WeaponKick;
    }

	void ChangeArrowType()
	{
		arrowTimer = 0;
	}

    public void CollectAmmo(AmmutionTypes type)
    {
        List<AmunitionConfig> tmpList;
        if( AmmunitionsByType.TryGetValue(type, out tmpList) )
        {
            foreach( AmunitionConfig ammo in tmpList )
            {
                ammo.AddClip();
            }
        }
    }

    public int CurrentArrowType
    {
        get
        {
            return currentArrowType;
        }
    }

    public int NumWeapons
    {
        get
        {
            return Arrows.Length;
        }
    }

    public WeaponConfig CurrentWeapon
    {
        get
        {
            return Arrows[currentArrowType];
        }
    }

    /// <summary>
    /// Refuses when there is no reserve, a reload is already ticking, or the weapon has MaxCapacity
    /// 0 and so never needs ammo; otherwise it only sets doReload, and Update performs the timed
    /// transfer.
    /// </summary>
    public void Reload()
    {
        Debug.Log("trying to realodingA");
        
        if( Arrows[currentArrowType].ammunition.BulletsTotal <= 0 
           || Arrows[currentArrowType].ammunition.ReloadTimer > 0 
           || Arrows[currentArrowType].ammunition.MaxCapacity == 0 )
        {            
            if( onReloadFail != null )
                onReloadFail(Arrows[currentArrowType]);
            Debug.Log("reload negado");
            return;
        }   
        
        Debug.Log("realodingA");

        if( onReloadStarted != null )
            onReloadStarted(Arrows[currentArrowType]);

        doReload = true;
    }

    /// <summary>
    /// newType must be a valid index into Arrows. Both the old and the new weapon's reload timers
    /// are cleared, so an interrupted reload restarts from zero.
    /// </summary>
    public void ChangeWeapon( int newType )
    {
        WeaponConfig c = Arrows[currentArrowType];
        c.ammunition.ReloadTimer = 0;
        
        doReload = false;
        naoAcabouBalasAntes = true;

        currentArrowType = newType;

        c = Arrows[currentArrowType];
        c.ammunition.ReloadTimer = 0;

        if( onChangeWeapon != null )
            onChangeWeapon(c);
    }

	// Update is called once per frame
	void Update () 
	{
		if( !ativado || !UseArrow )
            return; 

        WeaponConfig config = Arrows[currentArrowType];

		// Controle e calculo em volta do tempo que o player está segurando o botão de tiro
		bool useCharge = (config.ShootMode == WeaponType.BURST_MODE); // função pra diferencia de charge

        bool shootingKeyUp = false;

        // In burst mode a press records the start time and the release fires; otherwise pressed is
        // forced true and merely holding the key fires, limited only by SecondsPerArrow.
        if( useCharge )
		{
		    if( cInput.GetKeyDown("Shoot") )
			{
				startTime = Time.time;
		        pressed = true;
                if( config.ammunition.CurrentCapacity >= config.ammunition.CostPerBullet )
                {
                    if( onShootStartCharge != null )
                        onShootStartCharge(config);
                }
		    }

            shootingKeyUp = cInput.GetKeyUp("Shoot");
		}
        else
        {
            pressed = true;
            shootingKeyUp = cInput.GetKey("Shoot");
        }

        // Controle pra ver quando o player pode atirar a próxima seta
        if( !canShoot )
		{
			arrowTimer += Time.deltaTime;
			
			if( arrowTimer >= config.SecondsPerArrow )
			{
				// Subtracting keeps the overshoot: with SecondsPerArrow 0.25 and the timer at
				// 0.27, 0.02 carries into the next interval.
				arrowTimer -= config.SecondsPerArrow;
				canShoot = true;
			}
		}

        // A MaxCapacity of 0 counts as always loaded.
        bool haMunicao = config.ammunition.CurrentCapacity >= config.ammunition.CostPerBullet || config.ammunition.MaxCapacity == 0;

        if( cInput.GetKeyDown("Shoot") && pressed && !haMunicao && config.ammunition.BulletsTotal <= 0 )
        {
            if( onEmptyBullets != null )
                onEmptyBullets(config);
            Debug.Log("acabou2!");
        }
        else if( naoAcabouBalasAntes && !haMunicao )
        {
            if( config.ammunition.BulletsTotal > 0 )
            {
                // Reload
                
                Debug.Log("reloadB");
                if( onReloadStarted != null )
                    onReloadStarted(config);
            }
            else
            {
                if( onEmptyBullets != null )
                    onEmptyBullets(config);
                Debug.Log("acabou!");
            }

            // haMunicao is false here, so this branch runs once until a reload or weapon change
            // resets the flag.
            naoAcabouBalasAntes = haMunicao;
        }

        // reload!
        if( !haMunicao || ( doReload && config.ammunition.MaxCapacity > 0 ) )
        {
            // Clearing both flags cancels any charge in progress and blocks firing while empty or
            // reloading.
            pressed = false;
            canShoot = false;

            if( config.ammunition.BulletsTotal > 0 )
            {
                config.ammunition.ReloadTimer += Time.deltaTime;
                // The timer only advances while reserve bullets remain.
                if( config.ammunition.ReloadTimer > config.ammunition.ReloadTime )
                {
                    config.ammunition.ReloadTimer = 0;

                    // reload
                    config.ammunition.BulletsTotal += config.ammunition.CurrentCapacity;
                    // The partial clip goes back to the reserve before refilling: MaxCapacity 10,
                    // current 3, total 20 gives total 23, then current 10 and total 13; with total
                    // 5 and current 0 the clip gets 5 and the reserve 0.
                    config.ammunition.CurrentCapacity = Mathf.Min(config.ammunition.MaxCapacity, config.ammunition.BulletsTotal);
                    config.ammunition.BulletsTotal -= config.ammunition.CurrentCapacity;

                    if( config.ammunition.BulletsTotal < 0 )
                        config.ammunition.BulletsTotal = 0;

                    doReload = false;
                    naoAcabouBalasAntes = true;

                    Debug.Log("reloaded");
                    if( onReloadEnded != null )
                        onReloadEnded(config);
                }
            }
        }
        
		// Controle pra ver: Quando o player soltar o botão de disparo
		if( canShoot && shootingKeyUp && pressed && haMunicao )
		{
			// Cleared before the charge check, so a too-short charge still costs the fire-rate
			// delay and needs a fresh press.
			canShoot = false;
			pressed = false;
			
			endTime = Time.time;
			float timeDiff = endTime-startTime;

            // Se for a weapon do modo charge verifica se deu o tempo mínimo de charge
			if( useCharge && timeDiff < config.MinChargeTime )
			{
			    if( onShootFail != null )
                    onShootFail(config);

                Debug.Log("Não carregou");
				return;
			}

            // Normalized charge: held 0.6 s with ChargeTime 1.2 gives 0.5; anything at or past
            // ChargeTime gives 1.
            timeDiff = Mathf.Clamp01( timeDiff / config.ChargeTime);

            // consome a munição da arma no seu current
            if( config.ammunition.MaxCapacity >= config.ammunition.CostPerBullet )
            {
                // Deducted once per trigger, not per arrow, and skipped when MaxCapacity is below
                // the cost, as with a MaxCapacity of 0.
                config.ammunition.CurrentCapacity -= config.ammunition.CostPerBullet;
            }

			// Calcula a velocidade da seta
			float arrowSpeed = config.ArrowSpeed;
            // Charges at or below 0.1 keep the base speed; above that the speed eases from
            // ArrowSpeed toward ChargeSpeedBoost times it along quadOut.
            if( useCharge && timeDiff > 0.1f )
                arrowSpeed = Mathf.Lerp(config.ArrowSpeed, config.ChargeSpeedBoost * config.ArrowSpeed, Tools.quadOut(timeDiff));

            // Facing west adds 180 to the aim angle, the same convention used for each arrow's
            // angle below.
            CameraShakeVal[0] = ar.currentAngle + ( pc.FACING_DIR == PlatformController.FACING_EAST ? 0 : 180 );
            CameraShakeVal[1] = config.WeaponCameraShake;
            CameraShakeVal[2] = config.WeaponCameraShakeTime;
            
            BaseBehavior.MySendMessage("DoShakeCamera", CameraShakeVal, this);

			// Centers the fan on the aim: NumArrows 3 and AngleBetween 10 give VectorStart 10 and
			// offsets -10, 0 and +10, each then jittered within ±SpreadDegs.
			float VectorStart = ((config.NumArrows-1) * 0.5f) * config.AngleBetween;
			
			for( int i=0; i<config.NumArrows; i++ )
			{
                float randStartingAngle = ( ar.currentAngle + ( pc.FACING_DIR == PlatformController.FACING_EAST ? 0 : 180 ) + Random.Range(-config.SpreadDegs,config.SpreadDegs) + (i*config.AngleBetween) - VectorStart );

                // Calcula a posição inicial da seta (baseado na mira do player)
                Vector3 pos = ar.transform.localPosition;

                float cos = Mathf.Cos( randStartingAngle * Mathf.Deg2Rad );
                float sin = Mathf.Sin( randStartingAngle * Mathf.Deg2Rad );
                // The spawn point sits offsetLength units out along the arrow's own angle from the
                // bow, and is rounded to whole units below.
                pos.x += cos * offsetLength;
                pos.y += sin * offsetLength;

                if( onShoot != null )
                    onShoot(config);

                // Charged means burst mode with the normalized charge at or above PercToCharge; it
                // picks the charged prefab and raises onShootCharged.
                bool isCharged = useCharge && timeDiff >= config.PercToCharge;
                if( onShootCharged != null && isCharged )
                    onShootCharged(config);

                pos.x = Mathf.RoundToInt(pos.x);
                pos.y = Mathf.RoundToInt(pos.y);

				Debug.DrawRay(transform.position + pos, new Vector3(cos*32, 32*sin,0), Color.yellow, 1);
            
				#region kickback
				// Calcula o kickback do player baseado na posição da seta
				if( !pc.IsOnStair() )
				{
					// Kickback scales with the horizontal share of the aim, so shooting straight
					// up gives none; crouching cuts it to 20%, and it is skipped on stairs.
					float usingShotMoveKoef = Mathf.Abs(Vector3.Dot(new Vector3(cos, sin, 0), Vector3.right));
					float crouchModifier = (pc.Crouched ? .2f : 1);
					pc.Velocity += new Vector2(-ar.CurrentDir * pc.FACING_DIR * config.WeaponKickCorpo * usingShotMoveKoef * crouchModifier, 0);
				}
				#endregion
            
                GameObject go = null;

				if( isCharged )
                    go = ObjectPoolExtensions.Spawn(config.ChargedArrowPrefab, transform.position + pos);
                else
                    go = ObjectPoolExtensions.Spawn(config.ArrowPrefab, transform.position + pos);
                
                // pc.Velocity already includes this arrow's kickback, so the arrow inherits the
                // adjusted player velocity.
                go.GetComponent<ArrowMovement>().Reset(randStartingAngle, arrowSpeed, pc.Velocity, config.Gravity, config.TimeToLive, config.TimeToCauseDamage);

                go.transform.parent = ArrowContainer.transform;
			}
		}
	}

    void WeaponKick( WeaponConfig c )
    {
        StartCoroutine(Kick(c));
    }

    /// <summary>
    /// Moves the gun back by WeaponKickArma and the arm by WeaponKickBraco along x with a
    /// bounceInOut curve over 80% of SecondsPerArrow, then snaps both to their cached default
    /// positions.
    /// </summary>
    IEnumerator Kick( WeaponConfig c )
    {
        Vector3 tmpPos1 = arcoDefaultPosition;
        Vector3 tmpPos2 = new Vector3( arcoDefaultPosition.x-c.WeaponKickArma, arcoDefaultPosition.y, arcoDefaultPosition.z );

        Vector3 tmpBracoPos1 = bracoDefaultPosition; 
        Vector3 tmpBracoPos2 = new Vector3(bracoDefaultPosition.x-c.WeaponKickBraco, bracoDefaultPosition.y, bracoDefaultPosition.z );

        float time=0, timer = c.SecondsPerArrow*.8f;
        while( time < timer )
        {
            time += Time.deltaTime;
            float perc = time/timer;
            arcoPosition.transform.localPosition = Vector3.Lerp(tmpPos1, tmpPos2, Tools.bounceInOut(perc));
            bracoPosition.transform.localPosition = Vector3.Lerp(tmpBracoPos1, tmpBracoPos2, Tools.bounceInOut(perc));
            yield return null;
        }

        arcoPosition.transform.localPosition = arcoDefaultPosition;
        bracoPosition.transform.localPosition = bracoDefaultPosition;
    }

    /// <summary>
    /// Update only runs while both this flag and UseArrow are true.
    /// </summary>
    bool ativado = true;

    public void EnableArrow() { UseArrow = true; }
    public void DisableArrow() { UseArrow = false; }
    public bool UseArrow = true;
    void FreezePlayer() { ativado = false; }
    void UnfreezePlayer() { ativado = true; }

    public void NextWeapon()
    {
        // The modulo wraps past the last weapon to index 0; PrevWeapon wraps the other way to the
        // last index.
        ChangeWeapon( ( currentArrowType+1 ) % Arrows.Length ); 
    }

    public void PrevWeapon()
    {
        int toArrowType = currentArrowType-1;
        if( toArrowType < 0 )
            toArrowType = Arrows.Length-1;

        ChangeWeapon( toArrowType ); 
    }
}
