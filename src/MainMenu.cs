/*
 * Runs a set of Unity menu screens that derive from IBDMenu and are switched by MenuManager. On
 * Awake, MenuManager collects the IBDMenu objects in the scene; ShowMenu then activates the one
 * whose MenuType matches the request, deactivates the rest and calls Init on it. The screens reach
 * each other and the game through singletons: MenuManager.Instance, RoundManager, EntityLibrary,
 * and the PersistenceManager state that holds gold and owned characters. Character selection
 * builds one entry per library character and, each LateUpdate, treats the entry nearest centerPos
 * as selected. The two bomb screens spend or add gold after a coroutine delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public class CharacterSelectionScreen : IBDMenu
{
    /// <summary>
    /// Pairs the instantiated menu container, the character model placed under its BodyTransform,
    /// and the character's type. LateUpdate can then measure the model's position and check
    /// ownership by type.
    /// </summary>
    [Serializable]
    public class MenuCharacterContainer
    {
        public GameObject menuCharacter;
        public GameObject character;
        public EntityLibrary.CharacterType charType;
    }
    /// <summary>
    /// Filled by Init in library order, so index i holds character type i. LateUpdate and Play
    /// index into it, so Init must run before either.
    /// </summary>
    List<MenuCharacterContainer> menuCharacters;

    public Text buttonText;
    public GameObject menuCharacterPrefab;

    /// <summary>
    /// Recomputed every LateUpdate as the index of the entry closest to centerPos. Play reads it
    /// and also casts it straight to a CharacterType.
    /// </summary>
    int _selectedMenuCharIndex = 0;

    public Transform CharactersRoot;
    /// <summary>
    /// Only the x component is compared when picking the selected entry.
    /// </summary>
    public Vector3 centerPos;

    /// <summary>
    /// Lets Init build the entries once; every later call, which ShowMenu makes on each visit,
    /// returns early.
    /// </summary>
    bool isInit = false;


    public override MenuManager.Menu MenuType { get { return MenuManager.Menu.CharacterSelection; } }
    public override void Init()
    {
        if(isInit)
        {
            return;
        }
        isInit = true;

        int characters = EntityLibrary.Instance().characters.Length;
        // Gives the root 100 units of width per character, matching the spacing in
        // SetupMenuCharacter. For example, 5 characters give a width of 500.
        float size = characters * 100;
        CharactersRoot.GetComponent<RectTransform>().sizeDelta = new Vector2(size, CharactersRoot.GetComponent<RectTransform>().sizeDelta.y);

        menuCharacters = new List<MenuCharacterContainer>(characters);
        for (int i = 0; i < characters; ++i)
        {
            SetupMenuCharacter(i, size);
        }

    }



    void LateUpdate()
    {
        // Skips all work unless this screen is current, so the list isn't touched while other
        // menus show.
        if (MenuManager.Instance.CurrentMenu != MenuManager.Menu.CharacterSelection)
            return;

        //DEV: Using the character's transform position. This way when we update the character, the models change respectively.
        float delta = float.MaxValue;
        // Entry 0 is the fallback, so at least one character must exist.
        GameObject centerGO = menuCharacters[0].menuCharacter;
        _selectedMenuCharIndex = 0;
        // Because of the strict less-than, a tie keeps the earlier index. With models at x 0 and 2
        // and centerPos.x at 1, index 0 is selected.
        for (int i = 0; i < menuCharacters.Count; ++i)
        {
            float tempDelta = Mathf.Abs(centerPos.x - menuCharacters[i].character.transform.position.x);
            if (tempDelta < delta)
            {
                delta = tempDelta;
                centerGO = menuCharacters[i].menuCharacter;
                _selectedMenuCharIndex = i;
            }
        }

        // Every entry that isn't selected is reset to base scale 50, with a fixed body yaw,
        // spinning and animation off, and unowned characters blacked out.
        foreach (MenuCharacterContainer child in menuCharacters)
        {
            GameObject gO = child.menuCharacter;
            if (gO != centerGO)
            {
                gO.transform.localScale = Vector3.one * 50;

                // Resetting to identity before Rotate gives the same absolute 135-degree yaw every
                // frame instead of adding to the rotation each frame.
                gO.transform.FindChild("BodyTransform").rotation = Quaternion.identity;
                gO.transform.FindChild("BodyTransform").Rotate(0, 135, 0);

                gO.GetComponentInChildren<RotateBehavior>().enabled = false;
                gO.GetComponentInChildren<Animator>().enabled = false;
                Renderer[] renderers = gO.transform.FindChild("BodyTransform").GetComponentsInChildren<Renderer>();
                //The character is not owned
                if (!Singleton<PersistenceManager>.Instance.State.IsCharacterOwned(child.charType))
                {
                    foreach (var renderer in renderers)
                    {
                        renderer.material.color = Color.black;
                    }
                }
            }
        }
        // The selected entry is shown at three times the base scale, which is 150.
        centerGO.transform.localScale = Vector3.one * 50 * 3;

        //If the character is owned
        if (Singleton<PersistenceManager>.Instance.State.IsCharacterOwned(menuCharacters[_selectedMenuCharIndex].charType))
        {
            centerGO.GetComponentInChildren<RotateBehavior>().enabled = true;
            // Replaces the "?" label from SetupMenuCharacter once the character is owned, for
            // example right after a purchase.
            centerGO.GetComponentInChildren<MenuPlayer>().Name.text = EntityLibrary.Instance().GetCharacter(menuCharacters[_selectedMenuCharIndex].charType).prefab.name;
            //reset model color
            Renderer[] renderers = centerGO.transform.FindChild("BodyTransform").GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                // White undoes the black tint applied while the character was unowned.
                renderer.material.color = Color.white;
            }

            // The button label mirrors what Play will do: "OK" selects the character, "BUY!"
            // starts a purchase.
            buttonText.text = "OK";
        }
        else
        {
            buttonText.text = "BUY!";
        }
    }

    /// <summary>
    /// Builds the entry for library index i and appends it. Because Init calls it in order, list
    /// index and charType stay equal.
    /// </summary>
    void SetupMenuCharacter(int i, float size)
    {
        GameObject charContainer = Instantiate(menuCharacterPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        charContainer.transform.SetParent(CharactersRoot, false);

        // Unowned characters get "?" here; LateUpdate swaps in the real name once the character is
        // owned and centered.
        charContainer.GetComponentInChildren<MenuPlayer>().Name.text = Singleton<PersistenceManager>.Instance.State.IsCharacterOwned(i) ? EntityLibrary.Instance().GetCharacter(i).prefab.name : "?";
        charContainer.GetComponentInChildren<MenuPlayer>().Score.gameObject.SetActive(false);

        GameObject charObject = Instantiate(EntityLibrary.Instance().GetCharacter(i).prefab, Vector3.zero, Quaternion.identity) as GameObject;
        // Parenting under BodyTransform lets LateUpdate's rotation and the container's scale apply
        // to the model.
        charObject.transform.SetParent(charContainer.transform.FindChild("BodyTransform"), false);
        Utils.SetLayer(charObject.transform, LayerMask.NameToLayer("UI"));
        charObject.GetComponentInChildren<Animator>().enabled = false;
        // The animator starts disabled. The 0.3 speed takes effect only once something enables it.
        charObject.GetComponentInChildren<Animator>().speed = 0.3f;

        RectTransform rectTransform = charContainer.GetComponent<RectTransform>();
        // Centres the row on the root. With 4 characters, size is 400 and the entries sit at x
        // -200, -100, 0 and 100.
        rectTransform.anchoredPosition = new Vector2(i * 100 - size / 2, 0);

        menuCharacters.Add(new MenuCharacterContainer
            {
                menuCharacter = charContainer,
                character = charObject,
                charType = (EntityLibrary.CharacterType)i
            });
    }

    /// <summary>
    /// For an owned selection, stores the choice and returns to the start screen; otherwise, hands
    /// the type to ShopManager to buy.
    /// </summary>
    public void Play()
    {
        // The cast works because Init adds entries in library order with charType equal to the
        // index.
        EntityLibrary.CharacterType type = (EntityLibrary.CharacterType)_selectedMenuCharIndex;
        
        if(Singleton<PersistenceManager>.Instance.State.IsCharacterOwned(menuCharacters[_selectedMenuCharIndex].charType))
        {
    		Singleton<PersistenceManager>.Instance.State.Character = type;
            MenuManager.Instance.ShowMainMenu();
        }
        else
        {
            Singleton<ShopManager>.Instance.BuyCharacter(type);
        }
    }
}

public class DebugMenu : IBDMenu
{
    public override MenuManager.Menu MenuType { get { return MenuManager.Menu.DebugMenu; } }

    /// <summary>
    /// Toggles sign-in: signs out when authenticated and starts authentication otherwise. It does
    /// nothing when no such component is found in the scene.
    /// </summary>
    public void SignOutGoogle()
    {
        GoogleRealtime gr = FindObjectOfType<GoogleRealtime>();
        if(gr != null)
        {
            if(gr.IsAuthenticated())
            {
                gr.SignOut();
            }else
            {
                gr.Authenticate();
            }
        }
    }

    /// <summary>
    /// Does nothing when the realtime component isn't present in the scene.
    /// </summary>
    public void AcceptInvitesGoogle()
    {
        GoogleRealtime gr = FindObjectOfType<GoogleRealtime>();
        if(gr != null)
        {
            gr.AcceptInvites();
        }
    }

    public void MultipeeriOS()
    {
    }
}

public class HUDState : IBDMenu 
{
	public CanvasRenderer menuShortcut;
	public CanvasRenderer debugMenuShortcut;
	public CanvasRenderer gameTitle;
    public CanvasRenderer everyPlay;
	
	public Canvas hud;
	public Text roundTimer;
	public Text Gold;
    public Text Points;

	public override MenuManager.Menu MenuType { get { return MenuManager.Menu.HUD; } }

	/// <summary>
	/// Recomputes HUD element visibility every physics step from the current menu and gameplay
	/// type, so it follows menu changes without explicit calls.
	/// </summary>
	public void FixedUpdate()
    {
		// The HUD canvas is forced on every step, whatever menu is current.
		hud.gameObject.SetActive(true);
        menuShortcut.gameObject.SetActive(MenuManager.Instance.CurrentMenu == MenuManager.Menu.HUD);
        // The timer shows only in Classic or Multiplayer, only on the HUD, and only while its text
        // isn't "0". After SetTimer(0), it stays hidden.
        bool timerActive = (RoundManager.Instance().gameplayType == RoundManager.GameplayType.Classic ||
		                    RoundManager.Instance().gameplayType == RoundManager.GameplayType.Multiplayer
		                   ) &&
							MenuManager.Instance.CurrentMenu == MenuManager.Menu.HUD &&
		                    roundTimer.text != "0";
		roundTimer.gameObject.SetActive(timerActive);
		SetGold();
        // Points show only in Survival mode while the HUD is current.
        Points.gameObject.SetActive(MenuManager.Instance.CurrentMenu == MenuManager.Menu.HUD && RoundManager.Instance().gameplayType == RoundManager.GameplayType.Survival);
    }

	public void MainMenuShortcut()
	{
		// Hidden before the switch; FirstMoveDone turns the shortcut back on.
		menuShortcut.gameObject.SetActive(false);
		MenuManager.Instance.ShowMainMenu();
	}

    public void CharacterSelection()
    {
        MenuManager.Instance.ShowCharacterSelectionMenu();
    }

    internal void FirstMoveDone()
    {
        menuShortcut.gameObject.SetActive(true);
    }

	/// <summary>
	/// Writes the number to roundTimer and to a second Text found under it. GetComponentsInChildren
	/// includes roundTimer's own Text, so a second entry must exist.
	/// </summary>
	public void SetTimer(int timer)
	{
		roundTimer.text = timer.ToString();
		
        Text[] texts = roundTimer.GetComponentsInChildren<Text>();

        if(texts.Length < 2)
	    {
		    // When there is no second Text, only the main label is updated and its color is left
		    // unchanged.
		    return;
	    }
	    texts[1].text = timer.ToString();
		// Ten or fewer seconds turn the main label red. For example, 10 is red and 11 is white.
		if(timer <= 10)
		{
			roundTimer.color = Color.red;
		}
		else
		{
			roundTimer.color = Color.white;
		}
	}
    
	/// <summary>
	/// Called every FixedUpdate. While the HUD is current, it shows gold with a G suffix, so 250
	/// becomes "250G".
	/// </summary>
	public void SetGold()
	{
		int gold = Singleton<PersistenceManager>.Instance.State.Gold;
        Gold.gameObject.SetActive(MenuManager.Instance.CurrentMenu == MenuManager.Menu.HUD);
		if(Gold.gameObject.activeSelf)
		{
	      // Needs a second Text under Gold; texts[1] is read without a length check.
	      Text[] texts = Gold.gameObject.GetComponentsInChildren<Text>();
          Gold.text = gold.ToString()+"G";
          texts[1].text = gold.ToString()+"G";
		}
	}	
}
 
public class MainMenuState : IBDMenu 
{
	public override MenuManager.Menu MenuType { get { return MenuManager.Menu.StartScreen; } }
    public Text topScore;
    public GameObject pushNotifications;
	public CanvasRenderer showAd;
    /// <summary>
    /// Runs on every visit to the start screen, so the ad reward button is re-enabled each time.
    /// </summary>
    public override void Init()
    {
		showAd.GetComponentInChildren<Text>().text = "Earn G";
        showAd.GetComponent<Button>().interactable = true;
    }

    void Awake()
    {
    }



    /// <summary>
    /// Fills both the label and its second child Text. For example, 42 becomes "top 42".
    /// </summary>
    public void SetTopScore(int top)
    {
        topScore.text = "top "+top;
        Text[] texts = topScore.GetComponentsInChildren<Text>();
        texts[1].text = "top "+top;
    }

    /// <summary>
    /// The button is disabled right after the request, so it can be pressed once per visit until
    /// Init runs again.
    /// </summary>
    public void ShowAd()
    {
        IBDLog.Log("MainMenu:ShowAd", true);
        GameManager.Instance().ShowAd();

        showAd.GetComponentInChildren<Text>().text = "Earned 20G";
        showAd.GetComponent<Button>().interactable = false;
    }


    public void Play()
    {
        // Switching to the HUD first also turns off UI navigation events before the round starts.
        MenuManager.Instance.ShowNoneMenu();
        RoundManager.Instance().InitNextRound();
    }

    public void StartClassicMode()
    {
        MenuManager.Instance.ShowNoneMenu();
        RoundManager.Instance().InitClassicRound();
    }

	public void StartSurvivalMode()
    {
        MenuManager.Instance.ShowNoneMenu();
        RoundManager.Instance().InitSurvivalRound();
    }

    public void MultiPlayer()
    {
        IBDLog.Log("MainMenu:Multiplayer", true);
        MenuManager.Instance.ShowNoneMenu();
        NetworkManager.Instance.StartupMultiplayer();
    }
    public void ShowLeaderboard()
    {
        IBDLog.Log("MainMenu:ShowLeaderboard", true);
        NetworkManager.Instance.ShowLeaderboardUI();
    }

}
 
/// <summary>
/// Keeps a single persistent instance and switches screens by Menu value.
/// </summary>
public class MenuManager : MonoBehaviour 
{
    /// <summary>
    /// These values are matched against each IBDMenu's MenuType in ShowMenu.
    /// </summary>
    public enum Menu
    {
        HUD,
		Main,
        PauseScreen, 
        StartScreen, 
        Settings, 
        Credits, 
        CharacterSelection, 
        DebugMenu,
        RoundFinished,
        MultiPlayeriOS,
        TextDisplay,
        RandomPrize,
        RandomChar,
        AdMoneyText
    }

	bool isLoaded;
    public Menu CurrentMenu;

    IBDMenu[] _menus;

    public HUDState Hud;

	static MenuManager instance;
	
	MenuManager (){}
	
	/// <summary>
	/// On first access, looks up the MenuManager in the scene and marks it to survive scene loads.
	/// </summary>
	public static MenuManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof (MenuManager)) as MenuManager;
				DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

    /// <summary>
    /// When more than one MenuManager is found, this one destroys its GameObject immediately and
    /// skips setup.
    /// </summary>
    void Awake()
    {
		if(!isLoaded)
		{
			MenuManager[] instanceArray = GameObject.FindObjectsOfType<MenuManager>();
			if(instanceArray.Length > 1)
			{
				DestroyImmediate(this.gameObject);
				return;
			}
		}

		DontDestroyOnLoad(this);
        // Captured once. FindObjectsOfType returns only active objects, so every menu must be
        // active at this point to be switchable later.
        _menus = FindObjectsOfType<IBDMenu>();
		isLoaded = true;
    }

    void Start()
    {
        // The start screen is the first menu shown.
        ShowStartScreen();
    }


    public void ShowStartScreen()
    {
        ShowMenu(Menu.StartScreen);
    }

    void OnApplicationPause(bool paused)
    {
    }

    /// <summary>
    /// Each registered menu is active exactly when its MenuType matches, and matching menus get
    /// Init. A menu with the requested type must exist, because _curMenu is used afterwards.
    /// </summary>
    void ShowMenu(Menu menu)
    {
        IBDMenu _curMenu = null;

        // Activate only the requested menu
        foreach (IBDMenu m in _menus)
        {
            m.SetActive(m.MenuType == menu);
            if (m.MenuType == menu)
            {
                _curMenu = m;
                _curMenu.Init();
            }
        }
        CurrentMenu = menu;
        // Navigation is re-enabled on every switch; ShowNoneMenu turns it off again afterwards.
        EventSystem.current.sendNavigationEvents = true;
        // Enables a camera under the shown menu when there is one.
        if(_curMenu.GetComponentInChildren<Camera>() != null)
        {
        _curMenu.GetComponentInChildren<Camera>().enabled = true;            
        }
    }

    public void ShowNoneMenu()
    {
		// ShowMenu turns navigation events back on, so they must be disabled after it, not before.
		ShowMenu(Menu.HUD);
		EventSystem.current.sendNavigationEvents = false;
    }

	public void ShowMainMenu()
	{
		ShowStartScreen();
	}

	public void ShowAdMoneyScreen()
	{
		ShowMenu(Menu.AdMoneyText);
	}

    public void ShowCharacterSelectionMenu()
    {
        ShowMenu(Menu.CharacterSelection);
    }

    public void ShowSettingsMenu()
    {
        ShowMenu(Menu.Settings);
    }

    public void ShowTextDisplayMenu()
    {
        ShowMenu(Menu.TextDisplay);
    }

    public void ShowCreditsMenu()
    {
        ShowMenu(Menu.Credits);
    }
    public void ShowDebugMenu()
    {
        ShowMenu(Menu.DebugMenu);
    }

    public void ShowPauseScreen()
    {
        ShowMenu(Menu.PauseScreen);
    }

    public void ShowRoundFinished()
    {
        ShowMenu(Menu.RoundFinished);
    }

    public void ShowMultiplayeriOS()
    {
        ShowMenu(Menu.MultiPlayeriOS);
    }

    public void ShowRandomPrize()
    {
        ShowMenu(Menu.RandomPrize);
    }

    public void ShowRandomChar()
    {
        ShowMenu(Menu.RandomChar);
    }

    internal void ShowHUD()
    {
        ShowMenu(Menu.HUD);
    }

    /// <summary>
    /// Writes the points to the HUD label and, when present, to the second Text under it.
    /// </summary>
    public void SetPoints(int points)
    {
        Hud.Points.text = points.ToString();
        Text[] texts = Hud.Points.GetComponentsInChildren<Text>();
        if(texts.Length > 1)
        {
            texts[1].text = points.ToString();
        }
    }
}
 
public class MenuPlayer : MonoBehaviour 
{
	public TextMesh Name;
    public TextMesh Score;
    public GameObject Body;
}
 
/// <summary>
/// Scrolls a row of model copies by mouse drag and enlarges and animates the one nearest a fixed
/// center point.
/// </summary>
public class ModelScroll : MonoBehaviour 
{
    public GameObject model;
    List<GameObject> modelList;
    Transform modelParent;
    GameObject curObject;
    Vector3 centerPos;
    Vector3 lastPos = Vector3.zero;

    void Start()
    {
        modelParent = new GameObject("_modelParent").transform;
        modelList = new List<GameObject>();
        // The center point is 3 units ahead of this object and 1 unit below it.
        centerPos = transform.position + transform.forward * 3 - transform.up;

        // Ten copies are spaced 1 unit apart along this object's right axis, starting at the
        // center.
        for (int i = 0; i < 10; ++i)
        {
            GameObject gO = (GameObject)GameObject.Instantiate(model);
            gO.transform.position = centerPos + transform.right * i;
            gO.transform.parent = modelParent;
            modelList.Add(gO);
        }

        UpdateCurrentObject();
    }

    void Update()
    {

        if (Input.GetMouseButtonDown(0))
        {
            // Recording the press position makes the first drag frame move the models by zero.
            lastPos = Input.mousePosition;
            print(lastPos);
        }

        if (Input.GetMouseButton(0))
        {
            float x = Input.mousePosition.x - lastPos.x;
            lastPos = Input.mousePosition;
            // Each pixel of horizontal drag moves the row 0.01 world units, so a 100-pixel drag
            // shifts it one unit.
            modelParent.position += Vector3.right * x * 0.01f;

            UpdateCurrentObject();
        }
    }

    /// <summary>
    /// Selects the model whose x is nearest the center point. That model is scaled 2 and animated;
    /// the others are scaled 1 and frozen. Each model root must have an Animator.
    /// </summary>
    void UpdateCurrentObject()
    {
        float delta = float.MaxValue;
        GameObject centerGO = modelList[0];
        foreach (GameObject gO in modelList)
        {
            float deltaTemp = Mathf.Abs(centerPos.x - gO.transform.position.x);
            if (deltaTemp < delta)
            {
                delta = deltaTemp;
                centerGO = gO;
            }
        }

        foreach (GameObject gO in modelList)
        {
            if (gO != centerGO)
            {
                gO.transform.localScale = Vector3.one;
            }
            gO.GetComponent<Animator>().speed = 0;
        }
        centerGO.transform.localScale = Vector3.one * 2;
        centerGO.GetComponent<Animator>().speed = 1;

    }
}
 
public class MultiplayerMenu : IBDMenu 
{
	public override MenuManager.Menu MenuType { get { return MenuManager.Menu.MultiPlayeriOS; } }
}
 
/// <summary>
/// Init freezes game time and shows "3". Update counts down over three real seconds, then hides the
/// canvas and restores time.
/// </summary>
public class PauseScreenScript : IBDMenu 
{
	public override MenuManager.Menu MenuType { get { return MenuManager.Menu.PauseScreen; } }

	public Text pauseCountdownText;
    float timeLeft = 3f;

    public override void Init()
    {
        timeLeft = 3f;
        GetComponent<Canvas>().enabled = true;
		Time.timeScale = 0;
		pauseCountdownText.text = "3";
    }

    void Update()
    {
        // Unscaled time is needed because timeScale is 0 while paused, so scaled delta would never
        // advance.
        timeLeft-=Time.unscaledDeltaTime;
        // Checks run from lowest to highest. At 1.5 seconds left the label shows "2", at 0.5 it
        // shows "1", and below zero the canvas hides.
        if (timeLeft < 0)
        {
            GetComponent<Canvas>().enabled = false;
			Time.timeScale = 1;
        }else if(timeLeft < 1)
        {
			pauseCountdownText.text = "1";
        }else if(timeLeft < 2)
        {
            pauseCountdownText.text = "2";
        }
    }
}
 
/// <summary>
/// Charges 100 gold to open a bomb. After a delay, it reveals a randomly rolled character that a
/// further tap grants.
/// </summary>
public class RandomCharMenu : IBDMenu 
{
	public Text text;
	public GameObject bomb;
    GameObject bobberModel;
    public Transform players;

    ParticleSystem particles;
    GameObject[] blastPoints;

	bool _showPrize = false;
    int _chari = 0;

    public override MenuManager.Menu MenuType { get { return MenuManager.Menu.RandomChar; } }
    
	// Use this for initialization
	void Start () {
		
        // Four child points face left, right, forward and back; Explode moves them here and gives
        // them trigger colliders.
        blastPoints = new GameObject[4];

        for (int i = 0; i < 4; ++i )
        {
            blastPoints[i] = new GameObject("BlastPoint"+i);
            blastPoints[i].transform.parent = transform;
        }

        blastPoints[0].transform.forward = -transform.right;
        blastPoints[1].transform.forward = transform.right;

        blastPoints[2].transform.forward = transform.forward;
        blastPoints[3].transform.forward = -transform.forward;

        // Requires an object named BombPathParticles to be in the scene at Start.
        particles = GameObject.Find("BombPathParticles").GetComponent<ParticleSystem>();

	}

    public override void Init()
    {
        
        // Removes the model rolled on a previous visit before a new one is chosen.
        if(bobberModel != null)
        {
            Destroy(bobberModel);
            bobberModel = null;
        }
        text.text = "100G";
        text.gameObject.SetActive(true);
        bomb.SetActive(true);
        // Animator speed 0 marks the bomb as idle; Tap checks this to accept the first tap.
        bomb.GetComponentInChildren<Animator>().speed = 0f;
        _showPrize = false;
         // Reseeds from the clock on each visit. The tick count is cast to int.
         UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
        // The integer Range excludes its upper bound, so with 5 types the index is 0 to 4.
        _chari = UnityEngine.Random.Range(0, System.Enum.GetNames(typeof(EntityLibrary.CharacterType)).Length);
        bobberModel = Instantiate(EntityLibrary.Instance().GetCharacter(_chari).prefab);
        bobberModel.transform.SetParent(players, false);
        Utils.SetLayer(bobberModel.transform, LayerMask.NameToLayer("UI"));
    }

    /// <summary>
    /// The first tap while the bomb is idle pays 100 gold and starts it. After the reveal, a tap
    /// grants the character and returns to the start screen. Taps during the delay match neither
    /// branch.
    /// </summary>
    public void Tap()
    {
        if (bomb.activeSelf && bomb.GetComponentInChildren<Animator>().speed == 0f)
        {
            text.gameObject.SetActive(false);
            Singleton<PersistenceManager>.Instance.State.AddGold(-100);
            bomb.GetComponentInChildren<Animator>().speed = 1f;
            StartCoroutine(Explode());
        }
        else if (_showPrize)
        {
            Singleton<PersistenceManager>.Instance.State.SetCharacterOwned((EntityLibrary.CharacterType)_chari);
            MenuManager.Instance.ShowMainMenu();
        }
    }

    void FixedUpdate()
    {
        if(bobberModel != null)
        {
            // Keeps the rolled model hidden until Explode sets _showPrize.
            bobberModel.SetActive(_showPrize);
        }
    }

    public IEnumerator Explode()
    {
        // Waits two seconds of scaled game time before the blast.
        yield return new WaitForSeconds(2f);
        particles.transform.position = transform.position;

        foreach (GameObject gO in blastPoints)
        {
            var bC = gO.AddComponent<BoxCollider>();
            bC.isTrigger = true;
            bC.size = new Vector3(.5f, .5f, .5f);
            gO.transform.position = transform.position;
        }
        bomb.SetActive(false);
        // The reveal happens once; the flag also enables the claim branch in Tap.
        if (!_showPrize)
        {
            _showPrize = true;
            Singleton<PersistenceManager>.Instance.State.ShowedRandomCharMenu();
            // The label shows the rolled type's enum name.
            text.text = ((EntityLibrary.CharacterType)_chari).ToString();
            text.gameObject.SetActive(true);
        }
    }
}
 
/// <summary>
/// A free bomb that, once tapped, adds a random gold amount and returns to the start screen.
/// </summary>
public class RandomPrizeMenu : IBDMenu 
{
	public GameObject bomb;
    
    public Text text;
	
    ParticleSystem particles;
    GameObject[] blastPoints;

	bool _showPrize = false;
    int _amount = 0;

    public override MenuManager.Menu MenuType { get { return MenuManager.Menu.RandomPrize; } }


	// Use this for initialization
	void Start () {

        blastPoints = new GameObject[4];
        for (int i = 0; i < 4; ++i )
        {
            blastPoints[i] = new GameObject("BlastPoint"+i);
            blastPoints[i].transform.parent = transform;
        }

        blastPoints[0].transform.forward = -transform.right;
        blastPoints[1].transform.forward = transform.right;

        blastPoints[2].transform.forward = transform.forward;
        blastPoints[3].transform.forward = -transform.forward;

        particles = GameObject.Find("BombPathParticles").GetComponent<ParticleSystem>();

	}

    public override void Init()
    {
        text.gameObject.SetActive(false);
        bomb.SetActive(true);
        bomb.GetComponentInChildren<Animator>().speed = 0f;
        _showPrize = false;
		UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
        // Range(1,7) yields 1 to 6, so the prize is 20, 40, 60, 80, 100 or 120 gold.
        _amount = UnityEngine.Random.Range(1,7) * 20;
        text.text = _amount + "G";
    }

	public void Tap()
	{
		// Only an idle bomb, marked by animator speed 0, starts the sequence; later taps do
		// nothing.
		if(bomb.activeSelf && bomb.GetComponentInChildren<Animator>().speed == 0f)
		{
			bomb.GetComponentInChildren<Animator>().speed = 1f;
            StartCoroutine(Explode());
		}
	}

    void FixedUpdate()
    {
        // The amount label stays hidden until Explode sets _showPrize.
        text.gameObject.SetActive(_showPrize);
    }

	public IEnumerator Explode()
    { 
        yield return new WaitForSeconds(2f);
        particles.transform.position = transform.position;

        foreach (GameObject gO in blastPoints)
        {
            var bC = gO.AddComponent<BoxCollider>();
            bC.isTrigger = true;
            bC.size = new Vector3(.5f, .5f, .5f);
            gO.transform.position = transform.position;
        }
        bomb.SetActive(false);
        if (!_showPrize)
        {
            _showPrize = true;
			// Gold is added once, when the prize is revealed.
			Singleton<PersistenceManager>.Instance.State.AddGold(_amount);
	        Singleton<PersistenceManager>.Instance.State.ShowedRandomPrizeMenu();
            // Gives two more seconds to read the amount before returning to the start screen.
            yield return new WaitForSeconds(2f);
            MenuManager.Instance.ShowMainMenu();
        }
    }
}
