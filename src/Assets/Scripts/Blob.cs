/*
 * Runs one autonomous blob. Each time a speed-scaled timer runs out, the blob looks for the
 * nearest object within Vision that is not a teammate. It turns toward that object, or a random
 * way if none is found, and queues a jump or a dash impulse for FixedUpdate to apply. On collision
 * it picks up a droplet, hits an enemy blob during its post-dash attack window, or bounces off
 * BounceOffMask layers. Stats come from named BlobAttribute entries whose modifier changes raise
 * OnAttributeChanged, which resizes the blob.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Blob : MonoBehaviour {
    public int TeamID = -1;
    public float Health = 1;
    /// <summary>
    /// Raised by BlobAttribute with the attribute's name and its new clamped value, and subscribed
    /// to in OnEnable.
    /// </summary>
    public Action<string, float> OnAttributeChanged;

    [SerializeField]
    private float JumpUpStrength = 1;
    [SerializeField]
    private float JumpForwardStrength = 1;
    [SerializeField]
    private float BounceOffStrength = 1;
    [SerializeField]
    private float Vision = 1;
    [SerializeField]
    private float AttackRange = 0.2f;
    [SerializeField]
    private float AttackWindow = 0.1f;
    [SerializeField]
    private float DashStrength = 1;
    [Space]
    [SerializeField]
    private LayerMask BounceOffMask;
    [Space]
    [SerializeField]
    private LayerMask DetectionMask;
    [SerializeField]
    private AnimationCurve SizeCurve;

    /// <summary>
    /// Looked up by name. The blob reads "size", "speed", "jump" and "dash" itself, and GetAttValue
    /// throws when a name is missing, so each of these must be present.
    /// </summary>
    public List<BlobAttribute> Attributes;
    private Animator _animator;
    private string _animState;

    private Rigidbody _rigidbody;

    private float _timer;
    private float _attackTimer;

    private Vector3 _moveDir;
    private bool _hasJumped;
    private bool _hasDashed;

    public bool DEBUG;
    void Awake() {
        _animator = GetComponentInChildren<Animator>();
        _rigidbody = GetComponent<Rigidbody>();
        foreach (var att in Attributes)
        {
            // Must run before any modifier is added, since Initialize creates each attribute's
            // Modifiers list.
            att.Initialize(this);
        }
        // Called directly so the starting size sets scale and health; the event subscription only
        // happens later, in OnEnable.
        OnAttributeChangedHandler("size", GetAttValue("size"));

        // A random phase in 0..1 staggers when blobs make their first decision.
        _timer = UnityEngine.Random.value;
    }

    void Start() {
        if (Director.Instance != null) {
            Director.Instance.AddBlob(this);
        }
    }

    void OnEnable() {
        OnAttributeChanged += OnAttributeChangedHandler;
    }

    void OnDisable() {
        OnAttributeChanged -= OnAttributeChangedHandler;
    }
    
    void Update() {
        HandleAttackTimer();
        if (HandleTimer()) {
            HandleDecision();
        }
    }

    bool HandleTimer() {
        // The timer drains faster with higher speed: at speed 2 it drops by 2 per second, so a
        // decision comes every 0.5 s.
        _timer -= Time.deltaTime  * GetAttValue("speed");

        if (_timer <= 0) {
            // Adding 1 instead of resetting keeps any overshoot, so -0.1 becomes 0.9 and the
            // average pace holds.
            _timer += 1;
            return true;
        }
        return false;
    }

    void HandleAttackTimer() {
        if (_attackTimer > 0) {
            _attackTimer -= Time.deltaTime;
        }
    }

    void HandleDecision() {
        // find nearest touchable target
        var hits = Physics.SphereCastAll(transform.position, Vision, Vector2.one, 0, DetectionMask);
        
        // A cast distance of 0 makes this an overlap test of a Vision-radius sphere, so the
        // direction argument has no effect.
        var target = FindNearestTarget(hits, out float shortestDistance);

        bool isDrop = false;
        if (target == null) {
            var aimRot = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up);
            transform.rotation = aimRot;
        } else {
            var currentPos = transform.position;
            // Heights are zeroed so the aim rotation is pure yaw.
            currentPos.y = 0;

            var targetPos = target.position;
            targetPos.y = 0;

            var diff = targetPos - currentPos;
            
            var aimRot = Quaternion.LookRotation(diff, Vector3.up);
            transform.rotation = aimRot;

            // Droplets are always jumped toward, even when they lie within AttackRange.
            isDrop = target.GetComponent<Droplet>() != null;
        }

        // if nearest target is a droplet, go to droplet
        if (isDrop || shortestDistance > AttackRange)  {
            // With no target, shortestDistance stays infinite, so the blob jumps in its new random
            // direction.
            Jump();
        } else {
            Dash();
        }
    }

    /// <summary>
    /// Skips itself and blobs of its own team, compares horizontal distance only, and returns null
    /// when nothing is left. Non-blob hits such as droplets count as targets too.
    /// </summary>
    Transform FindNearestTarget(RaycastHit[] hits, out float shortestDistance) {
        shortestDistance = float.PositiveInfinity;
        int index = -1;
        for (int i = 0; i < hits.Length; i++) {
            var hit = hits[i];
            if (hit.transform == transform) {
                continue;
            }

            var blob = hit.transform.GetComponent<Blob>();
            if (blob != null && blob.TeamID == TeamID) {
                continue;
            }
            var pos = transform.position;
            pos.y = 0;

            var other = hit.transform.position;
            other.y = 0;

            float dis = Vector3.Distance(pos, other);
            if (dis < shortestDistance) {
                shortestDistance = dis;
                index = i;
            }
        }

        if (index == -1) {
            return null;
        }
        return hits[index].transform;
    }

    void OnAttributeChangedHandler(string name, float value) {
        if (name == "size") {
            // Health is only ever raised here: growing to size 3 with health 2 sets health to 3,
            // but shrinking leaves it as it is.
            if (value > Health) {
                Health = value;
            }
            
            transform.localScale = Vector3.one * SizeCurve.Evaluate(value);

        }
    }

    void Jump() {
        // Up force scales with the jump attribute while forward force stays fixed; both are
        // rotated into the blob's facing.
        _moveDir = transform.rotation * new Vector3(0, JumpUpStrength * GetAttValue("jump"), JumpForwardStrength);
        _hasJumped = true;
    }

    void Dash() {
        _moveDir = transform.rotation * new Vector3(0, 0, DashStrength * GetAttValue("dash"));
        _hasDashed = true;

        // Adds rather than sets the window, so dashes made close together lengthen the time in
        // which HandleDashAtBlob can deal damage.
        _attackTimer += AttackWindow;
    }

    void FixedUpdate() {
        // Impulses are chosen in Update but applied here in the physics step, and each flag is
        // cleared so it fires once.
        if (_hasJumped) {
            SetAnimState("Jump");
            _rigidbody.AddForce(_moveDir, ForceMode.Impulse);
            _hasJumped = false;
        }

        if (_hasDashed) {
            _rigidbody.AddForce(_moveDir, ForceMode.Impulse);
            _hasDashed = false;
        }
    }
    

    void OnCollisionEnter(Collision collision) {
        // Order matters: droplet pickup wins over an enemy hit, and an enemy hit wins over
        // bouncing.
        if (HandleDroplet(collision)) {
            return;
        }

        if (HandleDashAtBlob(collision)) {
            return;
        }

        // ORing in the layer's bit leaves the mask unchanged only when that layer is already in
        // it, so non-member layers play Impact and do not bounce.
        if (BounceOffMask != (BounceOffMask | (1 << collision.gameObject.layer))) {
            SetAnimState("Impact");
            return;
        }

        
        
        HandleBounceOff(collision);
    }

    bool HandleDashAtBlob(Collision collision) {
        if (_attackTimer <= 0) {
            return false;
        }
        var blob = collision.gameObject.GetComponent<Blob>();
        if (blob == null) {
            return false;
        }
        if (blob.TeamID == TeamID) {
            return false;
        }
        // Damage equals the attacker's current size; the struck blob only hits back if its own
        // attack window is open when its own collision callback runs.
        blob.Hit(GetAttValue("size"));
        
        return true;
    }

    public void Hit(float damage) {
        // Guards against a second removal, since Destroy only takes effect at the end of the
        // frame.
        if (Health <= 0) {
            return;
        }
        Health -= damage;
        if (Health > 0) {
            return;
        }
        Director.Instance.RemoveBlob(this);
        Destroy(gameObject);
    }

    bool HandleDroplet(Collision collision) {
        var droplet = collision.gameObject.GetComponent<Droplet>();
        if (droplet != null) {
            droplet.Use(this);
            return true;
        }
        return false;
    }

    void HandleBounceOff(Collision collision) {
        Vector3 normal =  Vector3.zero;
        // Averages the contact normals into one push direction away from the surface.
        for (int i = 0; i < collision.contactCount; i++) {
            normal += collision.GetContact(i).normal;
        }
        normal /= collision.contactCount;

        SetAnimState("Jump");
        _rigidbody.AddForce(normal * BounceOffStrength, ForceMode.Impulse);
    }

    void SetAnimState(string state) {
        // Skips a state that is already playing, so repeated calls do not restart its animation.
        if (state == _animState) {
            return;
        }
        _animState = state;
        _animator.Play(state);
    }

    BlobAttribute FindAtt(string attributeName) {
        // When several attributes share a name, only the first one is used.
        return Attributes.Find((a)=> {return a.Name == attributeName;});
    }
    public float GetAttValue(string attributeName) {
        BlobAttribute att = FindAtt(attributeName);

        if (att == null) {
            throw new System.NullReferenceException();
        }

        return att.Value;
    }
    public float GetAttMax(string attributeName) {
        BlobAttribute att = FindAtt(attributeName);
        
        if (att == null) {
            throw new System.NullReferenceException();
        }

        return att.GetMax();
    }    

    public void AddModAtt(string attributeName, int value) {
        BlobAttribute att = FindAtt(attributeName);
        
        if (att == null) {
            throw new System.NullReferenceException();
        }

        att.AddMod(value);
    }
    public void RemoveModAtt(string attributeName, int value) {
        BlobAttribute att = FindAtt(attributeName);
        
        if (att == null) {
            throw new System.NullReferenceException();
        }

        att.RemoveMod(value);
    }

    void OnDrawGizmosSelected() {
        Gizmos.color = Color.grey;
        Gizmos.DrawWireSphere(transform.position, Vision);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, AttackRange);
    }
}

[Serializable]
public class BlobAttribute {
    [SerializeField]
    private int _baseValue = 1;
    int _modifierSum;
    [SerializeField]
    private float _modifierWeight = 1;
    public float Value {
        get {
            return Mathf.Clamp(_baseValue + _modifierSum * _modifierWeight, _min, _max);
        }
    }
    /// <summary>
    /// Stays null until Initialize is called.
    /// </summary>
    public List<int> Modifiers {get;private set;}
    public string Name;
    [HideInInspector]
    public Blob Parent;
    
    [SerializeField]
    private float _min = 0.1f;
    [SerializeField]
    private float _max = 10;

    public void Initialize(Blob parent) {
        this.Parent = parent;
        _modifierSum = 0;
        Modifiers = new List<int>();
    }

    public void AddMod(int value) {
        Modifiers.Add(value);
        _modifierSum += value;
        // Listeners receive the clamped Value, not the raw modifier sum.
        Parent.OnAttributeChanged?.Invoke(Name, Value);
    }

    public void RemoveMod(int value) {
        // Removes a single occurrence of the value; values not in the list are ignored and raise
        // no event.
        if (!Modifiers.Contains(value)) {
            return;
        }
        Modifiers.Remove(value);
        _modifierSum -= value;
        Parent.OnAttributeChanged(Name, Value);
    }

    public float GetMax() {
        return _max;
    }
}
