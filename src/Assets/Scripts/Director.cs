/*
 * Tracks live blobs by team ID through a static Instance, counts the teams still alive, and raises
 * static win and lose events that slide in the result animators. It also maps the Q and E keys
 * onto the global time scale.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Director : MonoBehaviour
{
    [SerializeField]
    private int MaxTimeSpeed = 8;
    /// <summary>
    /// Blobs register in their Start, which for objects loaded with the scene runs after this Awake
    /// sets the instance.
    /// </summary>
    public static Director Instance;
    [SerializeField]
    private float _timeSpeed = 1;
    [SerializeField]
    private int _teamsAlive;
    [SerializeField]
    private int _playerTeamId = 1;
    Dictionary<int, List<Blob>> _blobs;
    public static Action OnGameWon;
    public static Action OnGameLost;
    [SerializeField]
    private Animator WinAnim;
    [SerializeField]
    private Animator LoseAnim;

    void Awake() {
        _blobs = new Dictionary<int, List<Blob>>();
        Instance = this;
        // The events are static, so the handlers are removed in OnDestroy to keep a destroyed
        // director from being called after the scene reloads.
        OnGameWon += OnWon;
        OnGameLost += OnLost;
    }

    void OnDestroy() {
        OnGameWon -= OnWon;
        OnGameLost -= OnLost;
    }

    void OnWon() {
        WinAnim.Play("SlideDown");
    }
    void OnLost() {
        LoseAnim.Play("SlideDown");
    }

    public void AddBlob(Blob blob) {
        if (!_blobs.ContainsKey(blob.TeamID)) {
            _blobs.Add(blob.TeamID, new List<Blob>());
            // A team is counted only the first time one of its blobs registers.
            _teamsAlive++;
        }
        _blobs[blob.TeamID].Add(blob);
    }

    public void RemoveBlob(Blob blob) {
        _blobs[blob.TeamID].Remove(blob);
        if (_blobs[blob.TeamID].Count > 0) {
            return;
        }

        _teamsAlive--;
        // With teams 1, 2 and 3 and player team 1, losing team 2 leaves 2 teams alive and returns;
        // losing team 3 then leaves 1, and the player's blobs remain, so the game is won. Losing
        // the player team always means a loss.
        if (_teamsAlive > 1 && blob.TeamID != _playerTeamId) {
            return;
        }

        if (blob.TeamID == _playerTeamId) {
            OnGameLost?.Invoke();
        } else if (_blobs[_playerTeamId].Count > 0) {
            OnGameWon?.Invoke();
        }
    }

    void Update() {
        HandleTimeSpeed();
    }
    void HandleTimeSpeed() {
        if (Input.GetKeyDown(KeyCode.Q)) {
            _timeSpeed--;
        }
        if (Input.GetKeyDown(KeyCode.E)) {
            _timeSpeed++;
        }

        // Q and E step by 1 within 1..MaxTimeSpeed.
        _timeSpeed = Mathf.Clamp(_timeSpeed, 1, MaxTimeSpeed);

        
        // The time scale also scales Time.deltaTime, so blob decision timers and physics speed up
        // together.
        Time.timeScale = _timeSpeed;
    }
}
