/*
 * A clickable star. On interaction it plays a random click sound, turns its static rigidbody
 * dynamic with an impulse and spawns a trail effect. When fallTimer ends, the star returns to its
 * start position as a static body and tweens its scale, and the collider is enabled again only
 * when the tween completes. Update drives the timer and tweener by hand. LateUpdate moves the
 * trail to the body and stores its velocity, which OnEnable restores if the object was disabled
 * mid-fall.
 */
using UnityEngine;
using System;

public class StarOnTheTreeInteractive : MonoBehaviour, IInteractiveObject
{

    [GetComponentInEditor]
    [SerializeField]
    private BoxCollider2D _collider;
    [GetComponentInEditor]
    [SerializeField]
    private Rigidbody2D _rigidBody;

    private Transform starTransform;

    [SerializeField]
    private StarOnTreeParamsScriptableObject paramsObject;

    private Vector3 scaleHolder = new Vector3();
    private Tweener scaleTweener;

    private Vector3 startPosition;

    private BaseTimer fallTimer;


    private Transform transfCach;
    private ParticleController starTrailEffect;
    private Vector3 effectPos;

    private Vector2 savedSpeed;

    private const float EFFECT_OFFSET = 0.55f;


    private void Awake()
    {
        // The listeners are attached once here. Each tween step sets a uniform scale, and
        // completion re-enables the collider.
        scaleTweener = new Tweener();
        scaleTweener.AddOnUpdateListener(SetStarScale);
        scaleTweener.AddOnCompleteListener(ActivateInteractive);

        _rigidBody.bodyType = RigidbodyType2D.Static;
        starTransform = _rigidBody.transform;

        // The start position is captured in local space while the body is still static.
        startPosition = starTransform.localPosition;
        fallTimer = new BaseTimer(paramsObject.fallTime, false, ReturnToStartPosition);

        transfCach = transform;
    }


    private static readonly string[] SOUNDS = new string[]
    {
        "starClick1",
        "starClick2",
        "starClick3",
        "starClick4"
    };

    public void OnInteraction()
    {
        // Clicks are ignored for the whole fall. The collider, disabled below, also stays off
        // until the scale tween ends.
        if (fallTimer.isActive)
        {
            return;
        }

        // The integer Range excludes its max, so the index runs from 0 to 3 and every sound can be
        // picked.
        SoundManager.instance.PlaySoundByClipName(SOUNDS[UnityEngine.Random.Range(0, SOUNDS.Length)]);

        _collider.enabled = false;


        _rigidBody.mass = paramsObject.mass;
        _rigidBody.gravityScale = paramsObject.gravityScale;
        _rigidBody.bodyType = RigidbodyType2D.Dynamic; 


        _rigidBody.AddForce(paramsObject.directionRange.getRandom * paramsObject.force, ForceMode2D.Impulse);

        fallTimer.Start();


        effectPos = transfCach.position;
        // The trail spawns EFFECT_OFFSET along z from the star's world position.
        effectPos.z += EFFECT_OFFSET;

        starTrailEffect = SafeInstanceMono_FindBeforeCreate<EffectsManager>.instance.GetEffect<ParticleController>(paramsObject.trailEffect);
        starTrailEffect.Play(effectPos);
    }


    private void ReturnToStartPosition()
    {
        // Emission is stopped and the reference dropped, so LateUpdate will not move this effect
        // again.
        starTrailEffect.EnableEmission(false);

        starTrailEffect = null;

        // Switching back to static stops gravity and the impulse from carrying the star away after
        // it is moved back.
        _rigidBody.bodyType = RigidbodyType2D.Static;
        starTransform.localPosition = startPosition;

        scaleTweener.TweenValue(paramsObject.scaleParams, paramsObject.scaleTime, true, Tweener.EAnimationType.ONCE);
    }

    private void ActivateInteractive()
    {
        _collider.enabled = true;
    }

    private void SetStarScale(float scale)
    {
        scaleHolder.x = scaleHolder.y = scaleHolder.z = scale;
        starTransform.localScale = scaleHolder;
    }

    private void OnEnable()
    {
        // savedSpeed is the velocity stored by the last LateUpdate while falling, so the fall
        // resumes with that speed.
        if(fallTimer.isActive)
        {
            _rigidBody.WakeUp();
            _rigidBody.velocity = savedSpeed;
        }
    }

    
    void Update()
    {
        if (fallTimer.isActive)
        {
            fallTimer.Update();
        }

        if (scaleTweener.isActive)
        {
            scaleTweener.Update();
        }
    }


    private void LateUpdate()
    {
        if (fallTimer.isActive)
        {
            // Assigning the Vector2 body position sets z to 0, so here the trail's z becomes
            // exactly EFFECT_OFFSET rather than being offset from the star's z as it is at spawn.
            effectPos = _rigidBody.position;
            effectPos.z += EFFECT_OFFSET;
            starTrailEffect.SetPosition(effectPos);

            savedSpeed = _rigidBody.velocity;
        }
    }
}
