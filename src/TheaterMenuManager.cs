using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// StartupScene's theater menu: a card per lobby in the theater list, and a new theater from the
/// creation form.
/// </summary>
public class TheaterMenuManager : MonoBehaviour
{
    [SerializeField] private GameObject theaterCardPrefab;
    [SerializeField] private TheaterListUI theaterList;

    [Header("Create theater")]
    [SerializeField] private Toggle privateToggle;
    [SerializeField] private TMP_InputField streamerNameInput;
    [SerializeField] private TMP_InputField theaterNameInput;
    [SerializeField] private Slider maxPlayersSlider;

    private async void Start()
    {
        // One frame, so LobbyManager's Start has set its Instance.
        await Task.Yield();
        Refresh();
    }

    public async void Refresh()
    {
        List<Lobby> lobbies = await LobbyManager.Instance.QueryLobbies();
        Transform content = theaterList.scrollView.content;
        foreach (Transform card in content)
        {
            Destroy(card.gameObject);
        }
        foreach (Lobby lobby in lobbies)
        {
            Instantiate(theaterCardPrefab, content).GetComponent<TheaterCardManager>().Init(lobby);
        }
    }

    public async void CreateTheater()
    {
        var config = new LobbyConfig(privateToggle.isOn, streamerNameInput.text, theaterNameInput.text,
            Mathf.RoundToInt(maxPlayersSlider.value));
        LoadingTransitionManager.Instance.FadeIn();
        try
        {
            // On success the relay host switches to GameScene.
            await LobbyManager.Instance.CreateLobby(config);
        }
        catch (Exception e)
        {
            Debug.LogError("[TheaterMenuManager] Theater not created: " + e.Message);
            LoadingTransitionManager.Instance.FadeOut();
        }
    }
}
