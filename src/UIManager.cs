/*
 * Shows player stats and the game result in the UI by listening to static events from
 * PlayerController, TargetSelector and GameManager. It subscribes in OnEnable and unsubscribes in
 * OnDisable, so a disabled or destroyed instance is not called. On Windows it hides the on-screen
 * input, locks the cursor and lets Escape toggle the lock. Home and PlayAgain load scenes by name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    private static UIManager _instance;
    /// <summary>
    /// Finds the first UIManager in the scene on first use. It stays null if none exists.
    /// </summary>
    public static UIManager Instance
    {
        get {
            if( _instance == null)
            {
                _instance = FindObjectOfType<UIManager>();
            }
            return _instance;
        }   
    }
    public GameObject HumanUIElements;
    public GameObject DemonUIElements;
    public GameObject GameWinMenu;
    public GameObject GameLoseMenu;
    public GameObject FistButton;
    public GameObject AllCF2Input;
    public Slider SalvationSlider;
    public Slider HealthSlider;
    public Slider DemonPowerSlider;

    public TextMeshProUGUI DemonQuota;
    private PlayerController playerController;
    private void OnEnable()
    {
        // These are static events, so every subscription here needs its matching removal in
        // OnDisable.
        PlayerController.OnInitialized += OnPlayerInit;
        PlayerController.OnHealthChanged += OnHealthChanged;
        PlayerController.OnSalvationChanged += OnSalvationChanged;
        PlayerController.OnDemonPowerChanged += OnDemonPowerChanged;
        TargetSelector.OnQuotaChanged += OnQuotaChanged;
        GameManager.OnGameEnd += OnGameEnd;

    }
    private void OnDisable()
    {
        PlayerController.OnInitialized -= OnPlayerInit;
        PlayerController.OnHealthChanged -= OnHealthChanged;
        PlayerController.OnSalvationChanged -= OnSalvationChanged;
        PlayerController.OnDemonPowerChanged -= OnDemonPowerChanged;
        TargetSelector.OnQuotaChanged -= OnQuotaChanged;
        GameManager.OnGameEnd -= OnGameEnd;
    }

    private void OnGameEnd(bool isWin)
    {
        if (isWin)
        {
            GameWinMenu.SetActive(true);
        }
        else
        {
            GameLoseMenu.SetActive(true);
        }
    }

    private void Awake()
    {
        // On the Windows player and editor the touch controls are hidden and the cursor is locked.
        // Other platforms keep the touch controls.
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor)
        {
            AllCF2Input.SetActive(false);
            Cursor.lockState = CursorLockMode.Locked;
        }
        // The fist button is shown only when playing as the demon.
        FistButton.SetActive(GameSettings.isDemon);
    }
    void Update()
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape switches only between Locked and None, so a Confined cursor is left as it
                // is.
                if (Cursor.lockState == CursorLockMode.Locked)
                {
                    Cursor.lockState = CursorLockMode.None;
                }
                else if (Cursor.lockState == CursorLockMode.None)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                }
            }
        }
        
    }
    private void OnPlayerInit(PlayerController player)
    {
        playerController = player;
        // Each maximum is set before its value, because a Slider clamps its value to the current
        // range: with an old maximum of 1, a health of 80 would otherwise show as 1.
        SalvationSlider.maxValue = playerController.maxSalvation;
        SalvationSlider.value = playerController.salvation;
        HealthSlider.maxValue = playerController.maxHealth;
        HealthSlider.value = playerController.health;
        DemonPowerSlider.maxValue = playerController.maxDemonPower;
        DemonPowerSlider.value = playerController.demonPower;
        // Exactly one of the demon and human element groups is active.
        DemonUIElements.SetActive(GameSettings.isDemon);
        HumanUIElements.SetActive(!GameSettings.isDemon);
    }

    private void OnHealthChanged(float value)
    {
        HealthSlider.value = value;
    }
    private void OnSalvationChanged(float value)
    {
        if(SalvationSlider.value != value)
        {
            SalvationSlider.value = value;
        }
    }
    private void OnDemonPowerChanged(float value)
    {
        if (DemonPowerSlider.value != value)
        {
            DemonPowerSlider.value = value;
        }
    }
    public void OnQuotaChanged(int count)
    {
        // The count is shown over a fixed 100, e.g. 37 is shown as "37/100".
        DemonQuota.text = $"{count}/100";
    }

    public void Home()
    {
        // These scenes are loaded by name, so they must be included in the build.
        SceneManager.LoadScene("Menu");
    }
    public void PlayAgain()
    {
        SceneManager.LoadScene("CityDay");
    }
}
