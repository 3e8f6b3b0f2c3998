/*
 * Builds the game's scene in code. Build hands BuildObjects to Engine.Load, which makes the
 * prefabs and then the shared managers on one "Game" object. It also wires the fields the scripts
 * read, such as a block's particles, each player's bomb, the arena's prefabs and the menus' texts,
 * and gives every menu its own Canvas root. Prefabs are stored from what Engine.MakePrefab
 * returns, while scene objects such as the particles and the MenuManager are referenced directly.
 * Status reads the built scene back through MenuManager.Instance, the persisted gold and every
 * PlayerController present.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host's part of Unity's scene: builds in code the objects that the game's scene holds, with the components
/// and references that the scripts read. Art, sound and models are blank placeholders.
/// </summary>
public static class Scene
{
    public static void Build()
    {
        // Engine.Clear runs before Engine.Load, and the objects themselves are created inside
        // BuildObjects, passed as the load callback.
        Engine.Clear();
        Engine.Load(BuildObjects);
    }

    static GameObject Obj(string name, Transform parent = null, params Type[] types)
    {
        GameObject g = new GameObject(name, types);
        // With worldPositionStays false the child keeps its local values and so sits at its
        // parent's position; an object with no parent stays at the root.
        if (parent != null) g.transform.SetParent(parent, false);
        return g;
    }

    // A text with the child copy that the menus write the same value to.
    static Text Label(string name, Transform parent)
    {
        // Only the front Text is returned, so the "Shadow" child is reachable only through the
        // label's own transform.
        Text text = Obj(name, parent).AddComponent<Text>();
        Obj(name + "Shadow", text.transform).AddComponent<Text>();
        return text;
    }

    /// <summary>
    /// The Canvas is what IBDMenu.SetActive enables or disables to show the menu. menuType defaults
    /// to Main when no type is passed.
    /// </summary>
    static T Menu<T>(string name, MenuManager.Menu type = MenuManager.Menu.Main) where T : IBDMenu
    {
        GameObject g = Obj(name, null, typeof(Canvas));
        T menu = g.AddComponent<T>();
        menu.menuType = type;
        return menu;
    }

    /// <summary>
    /// isTrigger decides whether the box blocks movement or only reports overlaps. The bubble,
    /// pick-ups and fall collider are triggers; the block, pillar and wall are solid.
    /// </summary>
    static GameObject Box(string name, Vector3 size, bool trigger, Transform parent = null)
    {
        GameObject g = Obj(name, parent);
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        g.AddComponent<Renderer>();
        return g;
    }

    static GameObject Model(string name)
    {
        // An Animator sits at the root and a SkinnedMeshRenderer on the "Body" child. The caller
        // gets the object MakePrefab returns.
        GameObject g = Obj(name, null, typeof(Animator));
        Obj("Body", g.transform, typeof(SkinnedMeshRenderer));
        return Engine.MakePrefab(g);
    }

    static GameObject PlayerPrefab(string name, GameObject bomb, GameObject marker, bool human)
    {
        GameObject g = Obj(name, null, typeof(ModelController), typeof(Pathfinding.Seeker));
        BoxCollider box = g.AddComponent<BoxCollider>();
        // The box is 1 high with its centre at y 0.5, so it spans y 0 to 1 from the player's feet;
        // at 0.6 wide it is narrower than a one-unit cell.
        box.size = new Vector3(0.6f, 1, 0.6f);
        box.center = new Vector3(0, 0.5f, 0);
        box.isTrigger = true;
        g.layer = LayerMask.NameToLayer("Players");
        PlayerController player = g.AddComponent<PlayerController>();
        player.bombPrefab = bomb;
        player.isControlled = human;
        // Only computer players get an AIBehaviour with the marker prefab and a "Name" TextMesh
        // child. The human prefab instead has isControlled set.
        if (!human)
        {
            g.AddComponent<AIBehaviour>().markerPrefab = marker;
            Obj("Name", g.transform, typeof(TextMesh));
        }
        return Engine.MakePrefab(g);
    }

    static void BuildObjects()
    {
        Obj("EventSystem", null, typeof(EventSystem));
        // One particle system in the scene is shared by every block copied from the block prefab.
        ParticleSystem particles = Obj("BombPathParticles").AddComponent<ParticleSystem>();

        GameObject marker = Engine.MakePrefab(Obj("Marker", null, typeof(Renderer)));
        GameObject blockMarker = Obj("BlockMarker");
        // The blinking Renderer and BlinkScript sit on a child, and blockMarker itself is what
        // blockScript.markerObj receives.
        Obj("Blink", blockMarker.transform, typeof(Renderer), typeof(BlinkScript));
        Engine.MakePrefab(blockMarker);

        GameObject bomb = Box("Bubble", new Vector3(0.8f, 1, 0.8f), true);
        Obj("BubbleModel", bomb.transform, typeof(Renderer));
        bomb.AddComponent<AudioSource>();
        BombBehaviour bombScript = bomb.AddComponent<BombBehaviour>();
        // The placeholder clips carry only a name and a length in seconds.
        bombScript.audioCount = new AudioClip { name = "Count", length = 3 };
        bombScript.audioExplode = new AudioClip { name = "Explode", length = 1 };
        Engine.MakePrefab(bomb);

        GameObject block = Box("Block", Vector3.one, false);
        // The 0.9 trigger ends 0.45 from the block's centre, short of the 0.5 edge of the next
        // cell's one-unit box.
        Box("FallCollider", new Vector3(0.9f, 1, 0.9f), true, block.transform);
        BlockBehavior blockScript = block.AddComponent<BlockBehavior>();
        blockScript.particles = particles;
        blockScript.markerObj = blockMarker;

        GameObject game = Obj("Game");
        ArenaManager arena = game.AddComponent<ArenaManager>();
        arena.playersRoot = Obj("Players").transform;
        arena.blocksRoot = Obj("Blocks").transform;
        arena.powerupsRoot = Obj("PowerUps").transform;
        arena.blockPrefab = Engine.MakePrefab(block);
        arena.pillarPrefab = Engine.MakePrefab(Box("Pillar", Vector3.one, false));
        arena.wallPrefab = Engine.MakePrefab(Box("Wall", Vector3.one, false));
        // Only ExtraBomb and Fire get a pick-up prefab; None has no entry in powerupDict.
        foreach (ArenaManager.PowerUp kind in new[] { ArenaManager.PowerUp.ExtraBomb, ArenaManager.PowerUp.Fire })
        {
            GameObject pickup = Box("PickUp" + kind, new Vector3(0.6f, 1, 0.6f), true);
            pickup.AddComponent<PowerUpBehavior>().type = kind;
            arena.powerupDict[kind] = Engine.MakePrefab(pickup);
        }
        RoundManager rounds = game.AddComponent<RoundManager>();
        rounds.humanPrefab = PlayerPrefab("Player", bomb, marker, true);
        rounds.opponentPrefab = PlayerPrefab("AIPlayer", bomb, marker, false);
        rounds.roundTime = 60;
        game.AddComponent<AIManager>();
        game.AddComponent<GameManager>();
        game.AddComponent<PersistenceManager>();
        game.AddComponent<ShopManager>();
        game.AddComponent<NetworkManager>();
        game.AddComponent<GoogleRealtime>();
        EntityLibrary library = game.AddComponent<EntityLibrary>();
        // Entries follow the order of the CharacterType names, so entry i is the model for
        // (int)CharacterType i.
        string[] names = Enum.GetNames(typeof(EntityLibrary.CharacterType));
        library.characters = new EntityLibrary.CharacterEntry[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            library.characters[i] = new EntityLibrary.CharacterEntry { prefab = Model(names[i]) };
        }

        HUDState hud = Menu<HUDState>("HUD");
        hud.hud = Obj("HUDCanvas", hud.transform).AddComponent<Canvas>();
        hud.menuShortcut = Obj("MenuButton", hud.transform).AddComponent<CanvasRenderer>();
        hud.roundTimer = Label("Timer", hud.transform);
        hud.Gold = Label("Gold", hud.transform);
        hud.Points = Label("Points", hud.transform);
        // MenuManager keeps the HUD, and Status later reads it through MenuManager.Instance.Hud.
        Obj("MenuManager").AddComponent<MenuManager>().Hud = hud;

        MainMenuState main = Menu<MainMenuState>("MainMenu");
        main.topScore = Label("TopScore", main.transform);
        // The button's CanvasRenderer is what showAd holds, with its text on the "EarnGoldText"
        // child.
        main.showAd = Obj("EarnGold", main.transform, typeof(Button)).AddComponent<CanvasRenderer>();
        Obj("EarnGoldText", main.showAd.transform, typeof(Text));

        CharacterSelectionScreen select = Menu<CharacterSelectionScreen>("CharacterSelection");
        select.buttonText = Obj("PlayButtonText", select.transform).AddComponent<Text>();
        select.CharactersRoot = Obj("CharactersRoot", select.transform, typeof(RectTransform)).transform;
        // With the five CharacterType names, centerPos is at x -250.
        select.centerPos = new Vector3(-names.Length * 50, 0, 0);
        // The entry template is built at the root and then turned into a prefab. Its MenuPlayer
        // sits on a rotating "BodyTransform", with the Name and Score TextMeshes as its siblings.
        GameObject entry = Obj("MenuCharacter", null, typeof(RectTransform));
        MenuPlayer menuPlayer = Obj("BodyTransform", entry.transform, typeof(RotateBehavior)).AddComponent<MenuPlayer>();
        menuPlayer.Name = Obj("Name", entry.transform).AddComponent<TextMesh>();
        menuPlayer.Score = Obj("Score", entry.transform).AddComponent<TextMesh>();
        select.menuCharacterPrefab = Engine.MakePrefab(entry);
        // ModelScroll shows the first character's model, the one for Man.
        Obj("ModelScroll").AddComponent<ModelScroll>().model = library.characters[0].prefab;

        Menu<DebugMenu>("DebugMenu");
        Menu<MultiplayerMenu>("MultiplayerMenu");
        PauseScreenScript pause = Menu<PauseScreenScript>("PauseScreen");
        pause.pauseCountdownText = Obj("Countdown", pause.transform).AddComponent<Text>();

        // Both prize menus get a text and a "Bomb" with an animated "BombModel" child; only
        // RandomChar also gets the "Prize" transform as players.
        RandomCharMenu randomChar = Menu<RandomCharMenu>("RandomChar");
        randomChar.text = Obj("Text", randomChar.transform).AddComponent<Text>();
        randomChar.bomb = Obj("Bomb", randomChar.transform);
        Obj("BombModel", randomChar.bomb.transform, typeof(Animator));
        randomChar.players = Obj("Prize", randomChar.transform).transform;
        RandomPrizeMenu prize = Menu<RandomPrizeMenu>("RandomPrize");
        prize.text = Obj("Text", prize.transform).AddComponent<Text>();
        prize.bomb = Obj("Bomb", prize.transform);
        Obj("BombModel", prize.bomb.transform, typeof(Animator));

        foreach (MenuManager.Menu type in new[] { MenuManager.Menu.Settings, MenuManager.Menu.Credits, MenuManager.Menu.RoundFinished,
            MenuManager.Menu.TextDisplay, MenuManager.Menu.AdMoneyText })
        {
            // Menus with no class of their own are plain IBDMenu objects named after their type.
            // The type is passed so that MenuType reports it instead of Main.
            Menu<IBDMenu>(type.ToString(), type);
        }
    }

    /// <summary>
    /// One line of what shows: the current menu, gold, the HUD's timer and points, and the players alive.
    /// </summary>
    public static string Status()
    {
        HUDState hud = MenuManager.Instance.Hud;
        // Every PlayerController is counted, dead or alive. Four players with one dead read
        // "players alive: 3 of 4".
        PlayerController[] players = UnityEngine.Object.FindObjectsOfType<PlayerController>();
        int alive = 0;
        foreach (PlayerController p in players) if (p.IsAlive()) alive++;
        // activeSelf checks only the label's own flag, so a label switched off shows "-" even
        // though its Text still holds a value.
        return "menu: " + MenuManager.Instance.CurrentMenu + " | gold: " + Singleton<PersistenceManager>.Instance.State.Gold + "G"
            + " | timer: " + (hud.roundTimer.gameObject.activeSelf ? hud.roundTimer.text : "-")
            + " | points: " + (hud.Points.gameObject.activeSelf ? hud.Points.text : "-")
            + " | players alive: " + alive + " of " + players.Length;
    }
}
