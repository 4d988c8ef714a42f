using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Pooled arrow that flies under gravity and steps pixel by pixel through DPEntity collisions until
/// it hits an enemy or a wall, or its lifetime runs out.
/// </summary>
public class ArrowMovement : MonoBehaviour 
{
	public float speed = 1f;
	float gravity = 100f;
	public float angle;

	private float _moveX;
	private float _moveY;

	private Vector2 velocity;

	Transform transf, spriteTransform;
	Animator anim;
	DPEntity dpe;
	SpriteRenderer arrowSprite;
	ParticleSystem psEmite, psMove, psHit;

	string[] tiposLevel = new string[]{"level"};
	string[] tiposEnemy = new string[]{Constantes.enemyType};
    
	bool alive = true;
	float TimeToLive = 10;
    float TimeToDisable = 10;

	public event Action onSpawn;
	public event Action onHitLevel;
	public event Action onHitEnemy;
	public event Action onDestroy;

	void Awake()
	{
		dpe = GetComponent<DPEntity>();
		transf = transform;
		spriteTransform = transform.FindChild("sprite");
		anim = transf.FindChild("sprite/spr").GetComponent<Animator>();

		psEmite = transf.FindChild("particulaAtira").GetComponent<ParticleSystem>();
		psMove = transf.FindChild("particulaTravel").GetComponent<ParticleSystem>();
		psHit = transf.FindChild("particulaHit").GetComponent<ParticleSystem>();

		dpe.onMoveCollideX += HandleDpeonMoveCollide;
        // Both axes share one handler because a blocked move on either axis is treated the same
        // way.
        dpe.onMoveCollideY += HandleDpeonMoveCollide;
    }

    void HandleDpeonMoveCollide (DPEntity e, int sign, out bool result)
    {
        if( e.type == "level" )
        {
            HitWall();
            result = false;
        }
        else if( e.type == Constantes.enemyType )
        {
            HitEnemy(e);
            result = false;
        }

        // This assignment runs on every path, so the handler always reports true, even after a
        // wall or enemy hit.
        result = true;
    }
    
    // Método chamado assim que sai da pool
    public void Reset( float angle, float speed, Vector2 playerVel, float gravity, float TTL, float TimeToCauseDamage)
    {
		// Prepara a animação
		anim.SetInteger("state", 0);

		// Prepara o controlador de movimento
		_moveX = 0;
		_moveY = 0;
        this.TimeToLive = TTL;
        this.TimeToDisable = TimeToCauseDamage;
		
        // The angle is in degrees. The player's velocity is added after scaling, so an arrow fired
        // while running keeps that momentum. For example, angle 0, speed 500 and a player velocity
        // of (100, 0) give a velocity of (600, 0).
        this.velocity = new Vector2( Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad) );
        this.velocity *= speed;
		this.velocity += playerVel;
        
        this.gravity = gravity;

		// Define o angulo da seta no eixo Z
		spriteTransform.localRotation = Quaternion.Euler(0,0,angle);
		
		// Seta como vivo, assim recebe o FixedUpdate
		alive = true;
		
		// Ativa as particulas que não devem estar ativas de primeira
		psEmite.Play();
		psMove.Play();
		psHit.Play();
		
		psEmite.enableEmission = true;
		psMove.enableEmission = true;
		psHit.enableEmission = false;
		
		// Muda a rotação da particula de impacto da flecha para 270(ângulo no qual ela será disparada, antes de rotacionar para a colisão)
		psHit.transform.localRotation = Quaternion.Euler(270,0,0);
		
		// The coroutines are stopped by name before being restarted, so a respawned pooled arrow
		// does not keep timers from its previous life.
		StopCoroutine("KillAfterSecs");
		StartCoroutine("KillAfterSecs");

        StopCoroutine("DisableAfterSecs");
        StartCoroutine("DisableAfterSecs");

        // The type is restored here because HitWall and DisableAfterSecs clear it. Without this, a
        // recycled arrow could no longer be recognised as a player arrow.
        dpe.type = Constantes.playerArrow;

        if( onSpawn != null )
            onSpawn();
    }

	void FixedUpdate()
	{
		if( !alive )
		{
			return; 
		}

        // atualiza a gravidade 
        velocity.y -= gravity * Time.deltaTime;

        // atualiza o cálculo do velocity move para o total do velocity considerando o deltaTime
        float velMoveX = velocity.x * Time.deltaTime; 
        float velMoveY = velocity.y * Time.deltaTime; 

        // calcula o ângulo da atual velocidade da seta e move a seta para a próxima posição (portanto tudo isso com deltaTime)
        float tmpRotation = (Mathf.Atan2(velMoveY, velMoveX) * Mathf.Rad2Deg);
        angle = tmpRotation;
        spriteTransform.localRotation = Quaternion.Euler(0,0,tmpRotation);
        
        // Fractions of a pixel are carried to the next step, so slow components still move.
        _moveX += velMoveX;
        _moveY += velMoveY;
        velMoveX = Mathf.Round(_moveX);
        velMoveY = Mathf.Round(_moveY);
        _moveX -= velMoveX;
        _moveY -= velMoveY;

        // calcula para onde a flecha vai
		Vector3 startPos = transf.position;
		Vector3 targetPos = new Vector3( startPos.x + velMoveX, startPos.y + velMoveY, 0 );
		// faz uma verificação no caminho se existe algo no trajeto da flecha para parar no momento certo
		// se não colisionar com nada simplesmente seta a nova posição, se colidir com algo vai seta a flecha para a posição da colisão e lá se ira parar
		SweepEntity(dpe, startPos, targetPos);
	}

	/// <summary>
	/// Bresenham line walk between the rounded start and end pixels. Each single-pixel step on x or
	/// y is tested against enemies before walls, so an enemy standing against a wall is hit first.
	/// </summary>
	void SweepEntity( DPEntity entity, Vector3 StartPos, Vector3 EndPos )
	{
		int x0 = Mathf.RoundToInt(StartPos.x);
		int y0 = Mathf.RoundToInt(StartPos.y);
		int x1 = Mathf.RoundToInt(EndPos.x);
		int y1 = Mathf.RoundToInt(EndPos.y);

		int dx = Mathf.Abs(x1-x0);
		int dy = Mathf.Abs(y1-y0);
		int sx = 0;
		int sy = 0;
		
		if (x0 < x1) sx = 1; else sx = -1;
		if (y0 < y1) sy = 1; else sy = -1;

		// The error term decides whether the next step is on x, on y, or on both. For example,
		// dx=3 and dy=1 start it at 2, so x steps dominate.
		int err = dx-dy;

		DPEntity entityColided=null;

		while (true) 
		{
			// If start and end round to the same pixel, no step is taken and no collision is
			// tested this frame.
			if( x0 == x1 && y0 == y1 )
				break;

			int e2 = 2*err;

			if( e2 > -dy )
			{
				err -= dy;
				if( (entityColided = entity.CollideTypes(tiposEnemy, x0 + sx, y0)) != null )
				{
					entity.x = x0 + sx;
					entity.y = y0;
					HitEnemy(entityColided);
					return;
				}
				else if( (entityColided = entity.CollideTypes(tiposLevel, x0 + sx, y0)) != null )
				{
					entity.x = x0 + sx;
					entity.y = y0;
					HitWall();
					return;
				}
				else
				{
					entity.x = x0 + sx;
					entity.y = y0;
					x0 += sx;
				}
			}
			
			// This is checked again after the x step, so a diagonal end point does not take an
			// extra y step past the target.
			if( x0 == x1 && y0 == y1 )
				break;
			
			if( e2 < dx )
			{
				err += dx;
				if( (entityColided = entity.CollideTypes(tiposEnemy, x0, y0 + sy)) != null )
				{
					entity.y = y0 + sy;
					entity.x = x0;
					HitEnemy(entityColided);
					return;
				}
				else if( (entityColided = entity.CollideTypes(tiposLevel, x0, y0 + sy)) != null )
				{
					entity.y = y0 + sy;
					entity.x = x0;
					HitWall();
					return;
				}
				else
				{
					entity.y = y0 + sy;
					entity.x = x0;
					y0 += sy;
				}
			}
		}
	}

    // Método para quando colidir com um inimigo
	void HitEnemy( DPEntity other )
	{
        // Seta como morto
		alive = false;
		
		// Troca para a animação de colisão
		anim.SetInteger("state", 1);
		
		// Faz a partícula com efeito de colisão tocar
		psHit.Play();
		
		// Desativa a emissão das particulas de disparo e movimento
		psEmite.enableEmission = false;
		psMove.enableEmission = false;
		
		// Ativa a emissão da particula de colisão
		psHit.enableEmission = true;
		
        // Utilizado para rotacionar a particula de colisão no ângulo oposto ao da flecha (pra que a particula bata no chão e não saia voando atraves do chão)
		float tmpVelMoveX = velocity.x * Time.deltaTime;
		// The y component is negated so the impact particles point back against the direction of
		// travel and do not pass through the surface.
		float tmpVelMoveY = -velocity.y * Time.deltaTime;
		float tmpRotation = (Mathf.Atan2(tmpVelMoveY, tmpVelMoveX) * Mathf.Rad2Deg);
		// Multiplying keeps the 270 degree base rotation set in Reset and adds the impact angle on
		// top.
		psHit.transform.localRotation *= Quaternion.Euler(0,tmpRotation+270,0);

        other.CollideNotify(dpe);

        if( onHitEnemy != null )
            onHitEnemy();
	}

    // Método para quando colidir com uma parede
	void HitWall()
	{
        // Clearing the type stops the stuck arrow from being treated as a player arrow by other
        // entities.
        dpe.type = string.Empty;
        
        // Seta como morto
		alive = false;
		
		// Troca para a animação de colisão
		anim.SetInteger("state", 1);
		
		// Faz a partícula com efeito de colisão tocar
		psHit.Play();
		
		// Desativa a emissão das particulas de disparo e movimento
		psEmite.enableEmission = false;
		psMove.enableEmission = false;
		
		// Ativa a emissão da particula de colisão
		psHit.enableEmission = true;
		
        // Utilizado para rotacionar a particula de colisão no ângulo oposto ao da flecha (pra que a particula bata no chão e não saia voando atraves do chão)
		float tmpVelMoveX = velocity.x * Time.deltaTime;
		float tmpVelMoveY = -velocity.y * Time.deltaTime;
		float tmpRotation = (Mathf.Atan2(tmpVelMoveY, tmpVelMoveX) * Mathf.Rad2Deg);
		psHit.transform.localRotation *= Quaternion.Euler(0,tmpRotation+270,0);

        if( onHitLevel != null )
            onHitLevel();
	}

	// Usado para setar um tempo de vida máximo para a seta, caso ela não colida e nem saia da tela 
	IEnumerator KillAfterSecs()
	{
		yield return new WaitForSeconds(TimeToLive);
		Destroy();
	}

    /// <summary>
    /// After TimeToCauseDamage seconds the arrow loses its type and can no longer deal damage, but
    /// it stays visible until KillAfterSecs runs.
    /// </summary>
    IEnumerator DisableAfterSecs()
    {
        yield return new WaitForSeconds(TimeToDisable);
        dpe.type = string.Empty;
    }

	// Chamado quando a seta morrer e já tenha terminado todas as execuções necessárias para dá Destroy e recycle na seta
	void Destroy()
	{
		psEmite.enableEmission = false;
		psMove.enableEmission = false;
		psHit.enableEmission = false;

        if( onDestroy != null )
            onDestroy();

		// The arrow returns to the pool rather than being destroyed, so Reset must restore every
		// piece of state it uses.
		this.Recycle();
	}

	/// <summary>
	/// Accumulates fractional movement and translates only by whole pixels, keeping the remainder
	/// for later calls. For example, two calls of 0.6 move 1 pixel, with -0.2 carried over.
	/// </summary>
	void MoveBy(float x, float y) 
	{
		_moveX += x;
		_moveY += y;
		
		x = Mathf.RoundToInt(_moveX);
		y = Mathf.RoundToInt(_moveY);
		
		_moveX -= x;
		_moveY -= y;
		
		transf.Translate(x, y, 0);
	}
}
