/*
 * Switches the game's screens and popups by object name. One screen is active at a time, and
 * popups form a stack in which only the top is active; each object gets its Init as it is shown.
 * It also holds what the menus choose (player, environment, three power-up flags, confirm amount,
 * info item) for later screens to read. Its events pass popup outcomes to whoever subscribed.
 * Awake publishes Instance, and the first Update hides every popup and takes the first player and
 * environment from SaveController, so that content must be ready by the end of the first frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ScreenManager : MonoBehaviour
{
     /// <summary>
     /// Set in Awake, so it is null before then; a second instance would replace it.
     /// </summary>
     public static ScreenManager Instance;

     /// <summary>
     /// Each event is raised only when it has subscribers, so raising one with none does nothing.
     /// </summary>
     public event Action AgeGateConfirmed;
     public event Action LevelupClosed;
     public event Action HighScoreClosed;
     public event Action PauseFinished;
     public event Action LeftGameplay;
     public event Action<bool> PurchaseFinished;
     public event Action<bool> ConfirmationFinished;

     // the screens and popups, each object named as GoToScreen and ShowPopup name it
     [SerializeField]
     private GameObject[] Screens;
     [SerializeField]
     private GameObject[] Popups;

     /// <summary>
     /// Null until the first GoToScreen; after that, the name of the one active screen.
     /// </summary>
     private string currentScreen;
     /// <summary>
     /// The first showing of Splash skips Init, and every later one calls it.
     /// </summary>
     private bool splashShown = false;
     /// <summary>
     /// Bottom first; every popup below the top stays on the stack but is inactive.
     /// </summary>
     private List<GameObject> popupStack = new List<GameObject>();
     /// <summary>
     /// Limits the set-up in Update to the first frame that completes it.
     /// </summary>
     private bool popupsHidden = false;

     private string player;
     private int playerActivation;
     private string environment;
     /// <summary>
     /// Three slots, so SetPowerup and GetPowerup take an index from 0 to 2 and throw on any other.
     /// </summary>
     private bool[] powerups = new bool[3];
     private string confirmObject;
     private int confirmAmount;
     private string infoItem;
     private bool infoIsPlayer;
     private bool kpMenuClicked;
     private string ageGateLocation = string.Empty;
     private bool noWifiIAP;
     private int freeCollectionTotal;
     private int freeCollectionFree;

     void Awake()
     {
          Instance = this;
     }

     void Update()
     {
          // the first frame's Starts have run: the popups have set themselves up and SaveController has its content
          if (!popupsHidden)
          {
               // Deactivates every popup, including one shown before this frame, which would then
               // stay on the stack while hidden.
               for (int i = 0; i < Popups.Length; i++)
               {
                    Popups[i].SetActive(false);
               }

               // Needs at least one player and one environment. An empty list throws here, and
               // because popupsHidden is still false, the set-up runs again next frame.
               SaveController.Players firstPlayer = SaveController.Instance.GetPlayers()[0];
               SetPlayer(firstPlayer.playerName, firstPlayer.activation);
               SetEnvironment(SaveController.Instance.GetEnvironments()[0].levelName);

               popupsHidden = true;
          }
     }

     /// <summary>
     /// Returns the first exact, case-sensitive match, or null; callers then fail on SetActive, so
     /// every name passed in must match an object.
     /// </summary>
     private GameObject FindObject(GameObject[] objects, string name)
     {
          for (int i = 0; i < objects.Length; i++)
          {
               if (objects[i].name == name)
               {
                    return objects[i];
               }
          }

          return null;
     }

     public void GoToScreen(string screen)
     {
          // The old screen is hidden before the new one is shown. Going to the current screen
          // hides it, shows it again and runs its Init once more.
          if (currentScreen != null)
          {
               FindObject(Screens, currentScreen).SetActive(false);
          }

          currentScreen = screen;
          GameObject screenObject = FindObject(Screens, screen);
          // The screen is made active before its Init runs.
          screenObject.SetActive(true);

          switch (screen)
          {
               case "Splash":
                    // the title screen's Start does the first showing's work
                    if (splashShown)
                    {
                         screenObject.GetComponent<SplashScreen>().Init();
                    }
                    splashShown = true;
                    break;
               case "Player":
                    screenObject.GetComponent<PlayerMenu>().Init();
                    break;
               case "Environment":
                    screenObject.GetComponent<EnvironmentMenu>().Init();
                    break;
               case "Powerup":
                    screenObject.GetComponent<PowerupMenu>().Init();
                    break;
               case "Gameplay":
                    // All three Gameplay components are set up, in this order, on every visit.
                    screenObject.GetComponent<GameplayConstants>().Init();
                    screenObject.GetComponent<GameplayUIManager>().Init();
                    screenObject.GetComponent<BubbleManager>().Init();
                    break;
          }
     }

     public string GetCurrentScreen()
     {
          return currentScreen;
     }

     public void ShowPopup(string popup)
     {
          // The previous top is hidden, not removed; PopupClosed shows it again.
          if (popupStack.Count > 0)
          {
               popupStack[popupStack.Count - 1].SetActive(false);
          }

          GameObject popupObject = FindObject(Popups, popup);
          popupStack.Add(popupObject);
          popupObject.SetActive(true);
          // Each popup needs an Animator, and its easeIn flag is set on every showing.
          popupObject.GetComponent<Animator>().SetBool("easeIn", true);

          switch (popup)
          {
               case "AgeGate":
                    popupObject.GetComponent<AgeGatePopup>().Init();
                    break;
               case "Confirmation":
                    popupObject.GetComponent<ConfirmPopup>().Init();
                    break;
               case "ConfirmExit":
                    popupObject.GetComponent<ConfirmExitPopup>().Init();
                    break;
               case "Credits":
                    popupObject.GetComponent<CreditsPopup>().Init();
                    break;
               case "EULA":
                    popupObject.GetComponent<EULAPopup>().Init();
                    break;
               case "FreeCollection":
                    // The counts come from SetFreeCollectionInfo, which must be called first; in
                    // the same way, NoWifi reads what SetupNoWifi stored.
                    popupObject.GetComponent<FreeCollectionPopup>().Init(freeCollectionTotal, freeCollectionFree);
                    break;
               case "HighScore":
                    popupObject.GetComponent<HighScorePopup>().Init();
                    break;
               case "IAPNotification":
                    popupObject.GetComponent<IAPNotificationPopup>().Init();
                    break;
               case "InfoPlayer":
               case "InfoEnvironment":
                    popupObject.GetComponent<InfoPopup>().Init();
                    break;
               case "Language":
                    popupObject.GetComponent<LanguagePopup>().Init();
                    break;
               case "LevelUp":
                    popupObject.GetComponent<LevelUpPopup>().Init();
                    break;
               case "MainMenu":
                    popupObject.GetComponent<MainMenuPopup>().Init();
                    break;
               case "MyStats":
                    popupObject.GetComponent<MyStatsPopup>().Init();
                    break;
               case "NoWifi":
                    popupObject.GetComponent<NoWifiPopup>().Init(noWifiIAP);
                    break;
               case "PattyGift":
                    popupObject.GetComponent<PattyGiftPopup>().Init();
                    break;
               case "Pending":
                    popupObject.GetComponent<PendingPopup>().Init();
                    break;
               case "PP":
                    popupObject.GetComponent<PrivacyPopup>().Init();
                    break;
               case "Purchase":
                    popupObject.GetComponent<PurchasePopup>().Init();
                    break;
               case "Rating":
                    popupObject.GetComponent<RatingPopup>().Init();
                    break;
               case "Settings":
                    popupObject.GetComponent<SettingsPopup>().Init();
                    break;
               case "Unlock":
                    popupObject.GetComponent<UnlockAvailablePopup>().Init();
                    break;
          }
     }

     public void PopupClosed()
     {
          // Pops the top popup; on an empty stack this throws.
          GameObject popupObject = popupStack[popupStack.Count - 1];
          popupStack.RemoveAt(popupStack.Count - 1);
          popupObject.SetActive(false);

          if (popupStack.Count > 0)
          {
               popupStack[popupStack.Count - 1].SetActive(true);
               // The popup underneath is shown again with its ease-in but gets no new Init.
               popupStack[popupStack.Count - 1].GetComponent<Animator>().SetBool("easeIn", true);
          }

          // Only a popup named Pause raises PauseFinished, after the pop; Pause has no case in
          // ShowPopup, so it opens without an Init.
          if (popupObject.name == "Pause" && PauseFinished != null)
          {
               PauseFinished();
          }
     }

     public bool PopupActive()
     {
          return popupStack.Count > 0;
     }

     public void HandleConfirmationYes()
     {
          // The confirmation closes before the event, so handlers see the stack without it and may
          // open a new popup on what remains.
          PopupClosed();
          if (ConfirmationFinished != null)
          {
               ConfirmationFinished(true);
          }
     }

     public void HandleConfirmationNo()
     {
          PopupClosed();
          if (ConfirmationFinished != null)
          {
               ConfirmationFinished(false);
          }
     }

     public void SetConfirmObject(string name)
     {
          confirmObject = name;
     }

     public void SetConfirmAmount(int amount)
     {
          confirmAmount = amount;
     }

     public int GetConfirmAmount()
     {
          return confirmAmount;
     }

     public void HandlePurchaseYes()
     {
          // Unlike the confirmation answers, these leave the popup stack as it is.
          if (PurchaseFinished != null)
          {
               PurchaseFinished(true);
          }
     }

     public void HandlePurchaseNo()
     {
          if (PurchaseFinished != null)
          {
               PurchaseFinished(false);
          }
     }

     public bool GetKPMenuClicked()
     {
          return kpMenuClicked;
     }

     public void SetKPMenuClicked(bool clicked)
     {
          kpMenuClicked = clicked;
     }

     public void ConfirmAgeGatePopup()
     {
          if (AgeGateConfirmed != null)
          {
               AgeGateConfirmed();
          }
     }

     public string GetAgeGateLocation()
     {
          return ageGateLocation;
     }

     public void CloseLevelupPopup()
     {
          if (LevelupClosed != null)
          {
               LevelupClosed();
          }
     }

     public void CloseHighScorePopup()
     {
          if (HighScoreClosed != null)
          {
               HighScoreClosed();
          }
     }

     public void PauseLeftGameplay()
     {
          // Handlers run before both events are cleared, so every listener must subscribe again
          // for the next round.
          if (LeftGameplay != null)
          {
               LeftGameplay();
          }

          // the round is over: nobody waits for this pause to finish
          PauseFinished = null;
          LeftGameplay = null;
     }

     public void SetInfoIsPlayer(bool isPlayer)
     {
          infoIsPlayer = isPlayer;
     }

     public bool GetInfoIsPlayer()
     {
          return infoIsPlayer;
     }

     /// <summary>
     /// Only the item name is kept; the sprites are not stored.
     /// </summary>
     public void SetInfoItem(string item, Sprite[] sprites)
     {
          infoItem = item;
     }

     public string GetInfoItem()
     {
          return infoItem;
     }

     public void SetPlayer(string playerName, int activation)
     {
          player = playerName;
          playerActivation = activation;
     }

     public string GetPlayer()
     {
          return player;
     }

     public int GetPlayerActivation()
     {
          return playerActivation;
     }

     public void SetEnvironment(string levelName)
     {
          environment = levelName;
     }

     public string GetEnvironment()
     {
          return environment;
     }

     public void SetPowerup(int index, bool selected)
     {
          powerups[index] = selected;
     }

     public bool GetPowerup(int index)
     {
          return powerups[index];
     }

     public void SetFreeCollectionInfo(int total, int free)
     {
          freeCollectionTotal = total;
          freeCollectionFree = free;
     }

     public void SetupNoWifi(bool iap)
     {
          // Read when ShowPopup next opens NoWifi.
          noWifiIAP = iap;
     }
}
