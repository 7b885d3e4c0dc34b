/*
 * Moves the owning player's rigidbody from raw axis input: Update samples the keys, and
 * FixedUpdate adds acceleration along that direction and caps the speed.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerController1 : NetworkBehaviour 
{
    [SerializeField] private float _acceleration = 80f;
    [SerializeField] private float _maxVelocity = 10f;
    private Vector3 _input;


    Rigidbody _rb;

    void Awake()
    {
        _rb = GetComponent<Rigidbody>();
    }

    public override void OnNetworkSpawn()
    {
        if (!IsOwner)
        {
            enabled = false;
        }
    }

    void Update()
    {
        _input = new(Input.GetAxisRaw("Horizontal"), 0, Input.GetAxisRaw("Vertical"));

    }

    void FixedUpdate()
    {
        HandleMovement();
    }

    void HandleMovement() 
    {
        // Normalizing keeps diagonal input as strong as straight input, and inside FixedUpdate
        // Time.deltaTime returns the fixed step.
        _rb.velocity += (_input.normalized * (_acceleration * Time.deltaTime));
        _rb.velocity = Vector3.ClampMagnitude(_rb.velocity, _maxVelocity);
    }
}
