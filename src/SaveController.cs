/*
 * Keeps the game's persistent state in one JSON file under the persistent data path and exposes it
 * through a single static `Instance`. `Start` loads content definitions, the level table and
 * localized text from resources, then reads the save file. It also picks screen-size layout
 * constants and starts the store, analytics and notification SDKs. Each setter reads the whole
 * save file, changes its keys and writes the whole file back, so in-memory fields and the file are
 * kept in step by hand. `UpdateTimedEvents`, `CheckForFreeKrabbyPatties` and `OnApplicationPause`
 * work out time-based high-score resets and returning-player rewards from the `lastTime` and
 * `dailyTime` stamps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class SaveController : MonoBehaviour
{
     /// <summary>
     /// One playable environment loaded from the "environments" array of ContentData; the three
     /// sprite arrays are loaded from resource names built by appending "_Bubble" to each listed
     /// entry.
     /// </summary>
     public struct Environments
     {
          public int id;
          public string name;
          public Sprite listImage;
          public int cost;
          public string levelName;
          public Sprite[] characterSprites;
          public Sprite[] powerupSprites;
          public Sprite[] dangerSprites;
     }

     /// <summary>
     /// One row of the level table, stored at index level-1 in `expLevels`; `experienceNeeded` is
     /// the score needed to leave that level and `bonusScore` is the multiplier returned for it.
     /// </summary>
     public struct ExpLevels
     {
          public uint experienceNeeded;
          public float bonusScore;
     }

     /// <summary>
     /// One selectable player from the "players" array of ContentData; `activation` is parsed as
     /// given and is not read anywhere in this class.
     /// </summary>
     public struct Players
     {
          public int id;
          public string name;
          public Sprite listImage;
          public int cost;
          public string playerName;
          public int activation;
     }

     /// <summary>
     /// A patty-count threshold that announces a new item; `GetNewUnlock` treats type 0 as a player
     /// whose list id is `id + 1` and type 1 as an environment whose list id is `id - 3`.
     /// </summary>
     public struct Unlocks
     {
          public int id;
          public int type;
          public string name;
          public int cost;
     }

     /// <summary>
     /// Set in `Start`, so callers that reach it earlier see null.
     /// </summary>
     public static SaveController Instance;

     private string savePath;

     /// <summary>
     /// Cached copies of the save keys "weekly", "monthly" and "allTime", refreshed by
     /// `UpdateTimedEvents` and `NewHighScore`.
     /// </summary>
     private int weeklyHighScore;
     private int monthlyHighScore;
     private int allTimeHighScore;

     /// <summary>
     /// Index 0 is the daily reward and indexes 1 to 3 are the rewards for 6, 13 and 29 or more
     /// days away; the same values are quoted in the local notification texts.
     /// </summary>
     private int[] krabbyPattyTimeAmounts = new int[] { 50, 100, 200, 500 };
     private int krabbyPattyLevelBonus = 100;
     /// <summary>
     /// Index into `unlocks` of the last unlock reported by `GetNewUnlock`, or -1 when there is
     /// none.
     /// </summary>
     private int currentNewUnlock;
     /// <summary>
     /// Guards the inventory query at the end of `Start` so it runs once per component instance.
     /// </summary>
     private bool firstTimeStart = true;

     private List<Environments> environments;
     private List<Players> players;
     private List<Unlocks> unlocks;
     /// <summary>
     /// Ids of owned environments and players, mirrored from the save arrays "userEnvironments" and
     /// "userPlayers"; index 0 is in both by default.
     /// </summary>
     private List<int> userEnvironments;
     private List<int> userPlayers;

     private int currentPatties;

     private JObject selectedLanguageText;

     private float sfxLevel;
     private float musicLevel;

     private int currentLevel;
     private int totalGamesPlayed;
     private uint currentScore;
     /// <summary>
     /// 0 weekly, 1 monthly, 2 all-time, matching the switch in `NewHighScore`.
     /// </summary>
     private int currentTypeOfHighScore = 0;

     private uint totalScore;
     private bool cheats = false;
     /// <summary>
     /// Store flags; `Start` sets `Google` to true and nothing in this class sets `Amazon`, so the
     /// Amazon-only branches stay off.
     /// </summary>
     private bool Google = false;
     private bool Amazon = false;

     /// <summary>
     /// Layout constants chosen from the screen resolution in `Start` and read through the
     /// `GetScreen...` getters; the defaults are zero offsets and a scale of 1.
     /// </summary>
     float offset;
     float offset2X;
     float offset2Y;
     float scale;
     bool iPad;
     bool iPhone5;

     private string countryCode;
     /// <summary>
     /// Rows are patty packs; column 0 is the amount shown with thousands separators and parsed
     /// back in `MadePurchase`, column 1 is the display price, which `SetGooglePrices` overwrites
     /// for the first three rows.
     /// </summary>
     private string[,] purchaseData = new string[,] {{"2,000", "$1.99"},
                                                            {"5,000", "$3.99"},
                                                            {"10,000", "$6.99"},
                                                            {"25,000", "$6.99"},
                                                            {"50,000", "$10.99"}};
     private string currencyCode = string.Empty;

     private string currentLanguage;
     private bool removeAlpha;
     private List<ExpLevels> expLevels;
     /// <summary>
     /// True while an in-app purchase flow is open, so a resume during it does not send the
     /// app-open and resume requests.
     /// </summary>
     private bool doingIAP = false;
     /// <summary>
     /// `freeKrabbyPatties` is recomputed on every check, while `newFreeKrabbyPatties` holds the
     /// pending reward until `RewardFreeKrabbyPatties` pays it out and clears it.
     /// </summary>
     private int freeKrabbyPatties;
     private int newFreeKrabbyPatties = 0;
     private bool gameIsPaused = false;

     private bool isMagnetizing = false;
     private int currentPriceIndex;

     /// <summary>
     /// Lets the first resume after launch skip the reward check, because `Start` has just run it
     /// through `UpdateTimedEvents`.
     /// </summary>
     private bool firstTimeLoad = true;


     /// <summary>
     /// Order matters: `Instance` and the lists must be set before anything reads them, the save
     /// file must exist before it is parsed, and the language text must be loaded before
     /// `UpdateTimedEvents` builds notification messages through `GetText`.
     /// </summary>
     void Start()
     {
          ScreenManager.Instance.AgeGateConfirmed += AgeGatePopupConfirmed;
          Debug.Log("The version of the code is: 10");

          Google = true;

          Instance = this;
          currentNewUnlock = -1;

          Application.targetFrameRate = 30;

          offset = 0.0f;
          offset2X = 0.0f;
          offset2Y = 0.0f;
          scale = 1f;

          Debug.Log("MY SCREEN WIDTH IS: " + Screen.width);
          Debug.Log("MY SCREEN HEIGHT IS: " + Screen.height);
          

          // The resolution checks run in sequence and each match overwrites the previous one, so
          // the last matching block wins; for 1280x800 the 1280 block matches and then the 800
          // block replaces it, giving an offset of -0.35 and a scale of 1.1, while 1280x768 ends
          // in the fourth block with -0.2 and 1.05.
          if (Screen.width == 1536 || Screen.height == 1536)
          {
               offset = -0.954385f;
               offset2X = 0.095f;
               offset2Y = 0.31667f;
               scale = 1.225f;
          }

          if ((Screen.width == 1280 && Screen.height != 720) || (Screen.height == 1280 && Screen.width != 720))
          {
               offset = -0.554385f;
               offset2X = 0.05f;
               offset2Y = 0.21667f;
               scale = 1.15f;
          }

          if (Screen.width == 1600 || Screen.height == 1600 || Screen.width == 1200 || Screen.height == 1200 || Screen.width == 900 || Screen.height == 900 || Screen.width == 800 || Screen.height == 800)
          {
               offset = -0.35f;
               offset2X = 0.025f;
               offset2Y = 0.11667f;
               scale = 1.1f;
          }

          if ((Screen.width == 480 && Screen.height == 800) || (Screen.width == 768 && Screen.height == 1280) || (Screen.width == 800 && Screen.height == 480) || (Screen.width == 1280 && Screen.height == 768))
          {
               offset = -0.2f;
               offset2X = 0.01f;
               offset2Y = 0.04667f;
               scale = 1.05f;
          }

          if (Screen.width == 600 || Screen.height == 600)
          {
               offset = -0.165f;
               offset2X = 0.0075f;
               offset2Y = 0.04667f;
               scale = 1.033f;
          }

          Debug.Log("THIS IS MY DEVICE: " + SystemInfo.deviceModel);

          removeAlpha = true;
          string[] ids = new string[] { "com.brimevex.bubbleparty.krabbypattypack1", "com.brimevex.bubbleparty.krabbypattypack2",
               "com.brimevex.bubbleparty.krabbypattypack3" };

          // Store, analytics and attribution SDKs are initialised before the save file is read;
          // the `Google` and `Amazon` flags decide which keys are used.
          if (Google)
               GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

          if (Google)
               Upsight.init("YOUR_UPSIGHT_APP_TOKEN", "YOUR_UPSIGHT_APP_SECRET");

          if (Amazon)
               Upsight.init("YOUR_UPSIGHT_AMAZON_APP_TOKEN", "YOUR_UPSIGHT_AMAZON_APP_SECRET");

          Upsight.registerForPushNotifications();
          Upsight.requestAppOpen();

          Upsight.sendContentRequest("app_start");

          // Rewards and purchases delivered through these events are written straight to the save
          // file by `UnlockedReward` and `MadePurchase`.
          UpsightManager.unlockedRewardEvent += UnlockedReward;
          UpsightManager.makePurchaseEvent += MadePurchase;

          DeltaDNA.Singleton<DeltaDNA.SDK>.Instance.Init("YOUR_DELTADNA_ENVIRONMENT_KEY",
           "http://collect3191bbblp.deltadna.net/collect/api",
           "http://engage3191bbblp.deltadna.net");

          MATBinding.Init ("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
          MATBinding.SetPackageName ("com.brimevex.BubbleParty");

          savePath = Application.persistentDataPath + "/Save.txt";
          Debug.Log(savePath);
          // A missing save file is replaced by defaults: volumes of 1, level 1, zero scores, only
          // id 0 owned in each list, and both time stamps set to now as `DateTime.ToBinary`
          // values.
          if (!File.Exists(savePath))
          {
               File.WriteAllText(savePath, "{ \"settings\": {\"music\": 1, \"sfx\": 1}, \"level\": 1, \"current_score\": 0, \"total_score\": 0, \"games_played\": 0, \"lastTime\": " +
                    System.DateTime.Now.ToBinary().ToString() + ", \"dailyTime\": " + System.DateTime.Now.ToBinary().ToString() +
                    ", \"weekly\": 0, \"monthly\": 0, \"allTime\": 0, \"userEnvironments\": [0], \"userPlayers\": [0], \"patties\": 0 }");
          }

          environments = new List<Environments>();
          players = new List<Players>();
          expLevels = new List<ExpLevels>();
          unlocks = new List<Unlocks>();
          userEnvironments = new List<int>();
          userPlayers = new List<int>();

          // ContentData must contain "environments", "players", "levels" and "unlocks" arrays; a
          // missing key or a non-numeric field makes the parse below throw and stops `Start`.
          TextAsset textAsset = (TextAsset)Resources.Load("ContentData", typeof(TextAsset));
          JObject obj = JObject.Parse(textAsset.text);
          JArray array = JArray.Parse(obj["environments"].ToString());

          for (int i = 0; i < array.Count; i++)
          {
               Environments env = new Environments();
               env.id = int.Parse(array[i]["id"].ToString());
               env.name = array[i]["name"].ToString();
               env.listImage = Resources.Load<Sprite>("Choose_Place_" + array[i]["listImage"].ToString());
               env.cost = int.Parse(array[i]["cost"].ToString());
               env.levelName = array[i]["levelName"].ToString();

               // Up to five distinct character bubbles are drawn at random from the list; with
               // fewer than five entries the extra slots stay null, and `itemsPicked` keeps the
               // same entry from being chosen twice.
               Sprite[] sprites = new Sprite[5];
               JArray jarray = JArray.Parse(array[i]["character_bubbles"].ToString());
               bool[] itemsPicked = new bool[jarray.Count];
               int rand = Random.Range(0, jarray.Count);
               for (int x = 0; x < jarray.Count - 1; x++)
               {
                    itemsPicked[rand] = false;
               }
               for (int x = 0; x < 5 && x < jarray.Count; x++)
               {
                    while (itemsPicked[rand])
                    {
                         rand = Random.Range(0, jarray.Count);
                    }
                    sprites[x] = Resources.Load<Sprite>(jarray[rand].ToString() + "_Bubble");
                    itemsPicked[rand] = true;
               }

               env.characterSprites = sprites;

               jarray = JArray.Parse(array[i]["powerup_bubbles"].ToString());
               sprites = new Sprite[jarray.Count];
               for (int x = 0; x < jarray.Count; x++)
               {
                    sprites[x] = Resources.Load<Sprite>(jarray[x].ToString() + "_Bubble");
               }

               env.powerupSprites = sprites;

               jarray = JArray.Parse(array[i]["danger_bubbles"].ToString());
               sprites = new Sprite[jarray.Count];
               for (int x = 0; x < jarray.Count; x++)
               {
                    sprites[x] = Resources.Load<Sprite>(jarray[x].ToString() + "_Bubble");
               }

               env.dangerSprites = sprites;

               environments.Add(env);
          }

          array = JArray.Parse(obj["players"].ToString());

          for (int i = 0; i < array.Count; i++)
          {
               Players player = new Players();
               player.id = int.Parse(array[i]["id"].ToString());
               player.name = array[i]["name"].ToString();
               player.listImage = Resources.Load<Sprite>("Choose_PowerPlayer_" + array[i]["listImage"].ToString());
               player.cost = int.Parse(array[i]["cost"].ToString());
               player.playerName = array[i]["playerName"].ToString();
               player.activation = int.Parse(array[i]["activation"].ToString());

               players.Add(player);
          }

          // The level table is read in file order, so entry i describes level i+1.
          array = JArray.Parse(obj["levels"].ToString());

          for (int i = 0; i < array.Count; i++)
          {
               ExpLevels level = new ExpLevels();
               level.experienceNeeded = uint.Parse(array[i]["experience"].ToString());
               level.bonusScore = float.Parse(array[i]["bonus"].ToString());

               expLevels.Add(level);
          }

          array = JArray.Parse(obj["unlocks"].ToString());

          for (int i = 0; i < array.Count; i++)
          {
               Unlocks unlock = new Unlocks();
               unlock.id = int.Parse(array[i]["id"].ToString());
               unlock.type = int.Parse(array[i]["type"].ToString());
               unlock.name = array[i]["name"].ToString();
               unlock.cost = int.Parse(array[i]["cost"].ToString());

               unlocks.Add(unlock);
          }
          
          JObject save = JObject.Parse(File.ReadAllText(savePath));

          // Only German, French and Dutch system languages have their own text; every other
          // language falls back to the "english" block.
          switch (Application.systemLanguage)
          {
               case SystemLanguage.German:
                    currentLanguage = "german";
                    break;
               case SystemLanguage.French:
                    currentLanguage = "french";
                    break;
               case SystemLanguage.Dutch:
                    currentLanguage = "dutch";
                    break;
               default:
                    currentLanguage = "english";
                    break;
          }

          // LanguageData holds one object per language key, and only the chosen language's object
          // is kept.
          textAsset = (TextAsset)Resources.Load("LanguageData", typeof(TextAsset));
          selectedLanguageText = JObject.Parse(textAsset.text);
          selectedLanguageText = JObject.Parse(selectedLanguageText[currentLanguage].ToString());

          // Owned ids are copied from the save into memory; these lists are what the store and
          // unlock checks read.
          array = JArray.Parse(save["userEnvironments"].ToString());
          for (int i = 0; i < array.Count; i++)
          {
               userEnvironments.Add(int.Parse(array[i].ToString()));
          }

          array = JArray.Parse(save["userPlayers"].ToString());
          for (int i = 0; i < array.Count; i++)
          {
               userPlayers.Add(int.Parse(array[i].ToString()));
          }

          // A count of 1 means only the default id 0 is owned. The chain sends at most one of
          // these placements; for players {0,1,2} and environments {0} it sends the "no
          // environments" one.
          if (userPlayers.Count == 1 && userEnvironments.Count == 1)
          {
               Upsight.sendContentRequest("app_start_nothing_unlocked");
          }
          else if (userPlayers.Count == 1)
          {
               Upsight.sendContentRequest("app_start_no_characters_unlocked");
          }
          else if (userEnvironments.Count == 1)
          {
               Upsight.sendContentRequest("app_start_no_environments_unlocked");
          }
          else if (userEnvironments.Count == 2)
          {
               Upsight.sendContentRequest("app_start_jellyfishfields_only_unlocked");
          }

          // This second chain runs independently of the first, so a launch can send two
          // placements; for players {0,1,2} it picks the branch for ids 1 and 2.
          if (userPlayers.Count > 1)
          {
               if (userPlayers.Contains(1) && userPlayers.Contains(2) && userPlayers.Contains(3))
               {
                    Upsight.sendContentRequest("app_start_sandy_patrick_plankton_only_unlocked");
               }
               else if (userPlayers.Contains(1) && userPlayers.Contains(2))
               {
                    Upsight.sendContentRequest("app_start_sandy_patrick_only_unlocked");
               }
               else if (userPlayers.Contains(1) && userPlayers.Contains(3))
               {
                    Upsight.sendContentRequest("app_start_plankton_patrick_only_unlocked");
               }
               else if (userPlayers.Contains(3) && userPlayers.Contains(2))
               {
                    Upsight.sendContentRequest("app_start_plankton_sandy_only_unlocked");
               }
               else if (userPlayers.Contains(1))
               {
                    Upsight.sendContentRequest("app_start_patrick_only_unlocked");
               }
               else if (userPlayers.Contains(2))
               {
                    Upsight.sendContentRequest("app_start_sandy_only_unlocked");
               }
               else if (userPlayers.Contains(3))
               {
                    Upsight.sendContentRequest("app_start_plankton_only_unlocked");
               }
          }

          // Counters and settings are parsed from the save after the content lists, so
          // `GetLevelBonus` can index `expLevels` with `currentLevel - 1`.
          currentPatties = int.Parse(save["patties"].ToString());
          currentLevel = int.Parse(save["level"].ToString());
          totalGamesPlayed = int.Parse(save["games_played"].ToString());
          currentScore = uint.Parse(save["current_score"].ToString());
          totalScore = uint.Parse(save["total_score"].ToString());

          JObject temp = JObject.Parse(save["settings"].ToString());
          musicLevel = float.Parse(temp["music"].ToString());
          sfxLevel = float.Parse(temp["sfx"].ToString());

          // Saved volumes are applied to the audio categories on each launch.
          AudioController.SetCategoryVolume("Music", musicLevel);
          AudioController.SetCategoryVolume("SFX", sfxLevel);

          // Applies the high-score resets, works out any returning-player reward, schedules
          // notifications and stamps the save with the current time.
          UpdateTimedEvents();
          if (firstTimeStart == true)
          {
               ids = new string[] { "com.brimevex.bubbleparty.krabbypattiespack1", "com.brimevex.bubbleparty.krabbypattypack2",
                    "com.brimevex.bubbleparty.krabbypattypack3" };
               GoogleIAB.queryInventory(ids);
               SetGooglePrices();

               firstTimeStart = false;
          }
     }

     void serviceNotReadyHandler(string error)
     {
          Debug.Log("Service is not ready");
     }

     void serviceReadyHandler()
     {
          Debug.Log("Service is ready");
     }

     void Update()
     {

     }

     /// <summary>
     /// Runs only on resume (`pauseStatus` false). After the first resume it repeats the
     /// free-reward check against the saved stamps and writes new stamps. The popup is shown only
     /// when the player is not in gameplay; otherwise the amount stays pending in
     /// `newFreeKrabbyPatties`.
     /// </summary>
     void OnApplicationPause(bool pauseStatus)
     {
          if (pauseStatus == false)
          {
               if (firstTimeLoad == false)
               {
                    JObject save = JObject.Parse(File.ReadAllText(Application.persistentDataPath + "/Save.txt"));
                    System.DateTime lastTime = System.DateTime.FromBinary(long.Parse(save["lastTime"].ToString()));
                    System.DateTime dailyTime = System.DateTime.FromBinary(long.Parse(save["dailyTime"].ToString()));

                    // `dailyTime` is passed by ref so the check can move it to now before it is
                    // written back.
                    CheckForFreeKrabbyPatties(lastTime, ref dailyTime);

                    save["lastTime"] = System.DateTime.Now.ToBinary().ToString();
                    save["dailyTime"] = dailyTime.ToBinary().ToString();

                    File.WriteAllText(Application.persistentDataPath + "/Save.txt", save.ToString());



                    if (ScreenManager.Instance.GetCurrentScreen() != "Gameplay" && GetFreeKrabbyPatties() > 0)
                    {
                         Debug.Log("It does have freeKrabbyPatties");
                         RewardFreeKrabbyPatties();
                    }
               }
               else
               {
                    firstTimeLoad = false;
               }

               if (doingIAP == false)
               {
                    Upsight.requestAppOpen();
                    Upsight.sendContentRequest("app_resume");
               }
          }
     }

     /// <summary>
     /// Rewrites `lastTime` to now on each call, so elapsed time is measured from the previous
     /// call, not from the previous session. Because `GetHighScores` calls this method, reading
     /// high scores also reschedules notifications and may set a pending reward.
     /// </summary>
     public void UpdateTimedEvents()
     {
          JObject save = JObject.Parse(File.ReadAllText(savePath));

          System.DateTime lastTime = System.DateTime.FromBinary(long.Parse(save["lastTime"].ToString()));
          System.DateTime dailyTime = System.DateTime.FromBinary(long.Parse(save["dailyTime"].ToString()));

          System.DateTime now = System.DateTime.Now;
          // The week is taken to start on the Sunday before `lastTime`, at midnight. If `lastTime`
          // was a Wednesday afternoon, `days` is 3 and `start` is that Sunday's midnight, so the
          // weekly score resets once now reaches the following Sunday.
          int days = (int)lastTime.DayOfWeek;
          if (days < 0)
          {
               days += 7;
          }

          System.DateTime start = lastTime.AddDays((-1) * days).Date;
          Debug.Log(start);
          Debug.Log(now);
          Debug.Log((now - start).Days);

          if ((now - start).Days >= 7)
          {
               save["weekly"] = 0;
          }
          // The monthly score resets when now falls in a different calendar month or year from
          // `lastTime`, even if only a day has passed.
          if (lastTime.Month != now.Month || lastTime.Year != now.Year)
          {
               save["monthly"] = 0;
          }

          CheckForFreeKrabbyPatties(lastTime, ref dailyTime);

          UpdateLocalNotifications(dailyTime);

          save["lastTime"] = System.DateTime.Now.ToBinary().ToString();
          save["dailyTime"] = dailyTime.ToBinary().ToString();

          File.WriteAllText(savePath, save.ToString());
          // The explicit int conversions expect the score keys to hold whole numbers, which
          // `NewHighScore` and the default save both write.
          weeklyHighScore = (int)save["weekly"];
          monthlyHighScore = (int)save["monthly"];
          allTimeHighScore = (int)save["allTime"];
          Debug.Log("It finishes initialization");
     }

     /// <summary>
     /// Longer absences win over the daily reward. Seven days away gives
     /// `krabbyPattyTimeAmounts[1]`, 100, and the daily amount is skipped because a reward is
     /// already set. Same-day calls leave the amount at zero and keep any pending reward, since the
     /// setter runs only for a positive amount.
     /// </summary>
     void CheckForFreeKrabbyPatties(System.DateTime lastTime, ref System.DateTime dailyTime)
     {
          freeKrabbyPatties = 0;

          int numDays = (System.DateTime.Now - lastTime).Days;
          Debug.Log("THE CURRENT DAYS PAST IS: " + numDays);

          if (numDays >= 29)
          {
               freeKrabbyPatties = krabbyPattyTimeAmounts[3];
          }
          else if (numDays >= 13)
          {
               freeKrabbyPatties = krabbyPattyTimeAmounts[2];
          }
          else if (numDays >= 6)
          {
               freeKrabbyPatties = krabbyPattyTimeAmounts[1];
          }

          // The daily reward needs at least one whole day since `dailyTime`, which is then moved
          // to now so the next daily reward counts from this check.
          numDays = (System.DateTime.Now - dailyTime).Days;
          if (numDays >= 1 && freeKrabbyPatties == 0)
          {
               freeKrabbyPatties = krabbyPattyTimeAmounts[0];
          }

          dailyTime = System.DateTime.Now;

          Debug.Log("BECAUSE OF THIS MY AMOUNT OF KRABBY PATTIES IS: " + freeKrabbyPatties);

          if (freeKrabbyPatties > 0)
          {
               SetFreeKrabbyPatties(freeKrabbyPatties);
          }
     }

     /// <summary>
     /// Each notification has its own fixed ID, so sending it again on the next call presumably
     /// replaces the earlier schedule rather than adding a copy. The delay and repetition values
     /// are passed to the notification plugin as given.
     /// </summary>
     void UpdateLocalNotifications(System.DateTime dailyTime)
     {
          ELANNotification myNotification = new ELANNotification();
          // Messages need "local_notification_daily_*" and "local_notification_inactive_*" keys in
          // the chosen language block, because `GetText` throws on a missing key.
          myNotification.message = GetText("local_notification_daily_1") + " " + krabbyPattyTimeAmounts[0] + GetText("local_notification_daily_2");
          myNotification.delay = 86430;
          myNotification.title = "SpongeBob Bubble Party";
          myNotification.repetition = 86430;
          myNotification.ID = 1;
          myNotification.send();

          myNotification = new ELANNotification();
          myNotification.message = GetText("local_notification_inactive_1") + " " + krabbyPattyTimeAmounts[1] + GetText("local_notification_inactive_2");
          myNotification.delay = 518430;
          myNotification.title = "SpongeBob Bubble Party";
          myNotification.repetition = 259230;
          myNotification.ID = 20;
          myNotification.send();

          myNotification = new ELANNotification();
          myNotification.message = GetText("local_notification_inactive_1") + " " + krabbyPattyTimeAmounts[2] + GetText("local_notification_inactive_2");
          myNotification.delay = 1123230;
          myNotification.title = "SpongeBob Bubble Party";
          myNotification.repetition = 259230;
          myNotification.ID = 300;
          myNotification.send();

          myNotification = new ELANNotification();
          myNotification.message = GetText("local_notification_inactive_1") + " " + krabbyPattyTimeAmounts[3] + GetText("local_notification_inactive_2");
          myNotification.delay = 2505630;
          myNotification.title = "SpongeBob Bubble Party";
          myNotification.repetition = 259230;
          myNotification.ID = 4000;
          myNotification.send();

          myNotification = new ELANNotification();
          myNotification.message = GetText("local_notification_inactive_1") + GetText("local_notification_inactive_2");
          myNotification.delay = 86430;
          myNotification.title = "SpongeBob Bubble Party";
          myNotification.repetition = 259230;
          myNotification.ID = 50000;
          myNotification.send();
     }

     public bool GetGoogle()
     {
          return Google;
     }

     public bool GetAmazon()
     {
          return Amazon;
     }

     /// <summary>
     /// Refreshes the resets through `UpdateTimedEvents` before copying the cached scores out, so a
     /// weekly or monthly score that has expired comes back as 0.
     /// </summary>
     public void GetHighScores(out int weekly, out int monthly, out int allTime)
     {
          UpdateTimedEvents();
          weekly = weeklyHighScore;
          monthly = monthlyHighScore;
          allTime = allTimeHighScore;
     }

     public int GetCurrentTypeOfHighScore()
     {
          return currentTypeOfHighScore;
     }

     /// <summary>
     /// `index` selects 0 weekly, 1 monthly or 2 all-time; any other value changes nothing except
     /// `currentTypeOfHighScore`, and the file is rewritten unchanged.
     /// </summary>
     public void NewHighScore(int index, int score)
     {
          currentTypeOfHighScore = index;

          JObject save = JObject.Parse(File.ReadAllText(savePath));

          switch (index)
          {
               case 0:
                    weeklyHighScore = score;
                    save["weekly"] = score;
                    break;
               case 1:
                    monthlyHighScore = score;
                    save["monthly"] = score;
                    break;
               case 2:
                    allTimeHighScore = score;
                    save["allTime"] = score;
                    break;
          }

          File.WriteAllText(savePath, save.ToString());
     }

     /// <summary>
     /// Redraws four character bubbles for environment `i`, leaving out the bubble whose name
     /// equals the current player from `ScreenManager`. The JSON entry is looked up by `env.id`, so
     /// ids must match positions in the "environments" array.
     /// </summary>
     public void RandomizeEnvironmentBubbles(int i)
     {
          TextAsset textAsset = (TextAsset)Resources.Load("ContentData", typeof(TextAsset));
          JObject obj = JObject.Parse(textAsset.text);
          JArray array = JArray.Parse(obj["environments"].ToString());

          // `Environments` is a struct, so `environments[i]` returns a copy; the changed copy has
          // to be put back into the list for the new sprites to take effect.
          Environments env = new Environments();
          env = environments[i];

          // Four slots here against five in `Start`, so after a redraw `characterSprites` is one
          // element shorter.
          Sprite[] sprites = new Sprite[4];

          JArray jarray = JArray.Parse(array[env.id]["character_bubbles"].ToString());
          bool[] itemsPicked = new bool[jarray.Count];
          int rand = Random.Range(0, jarray.Count);
          for (int x = 0; x < jarray.Count - 1; x++)
          {
               itemsPicked[rand] = false;
          }
          for (int x = 0; x < 4 && x < jarray.Count; x++)
          {
               while (itemsPicked[rand] || jarray[rand].ToString() == ScreenManager.Instance.GetPlayer())
               {
                    rand = Random.Range(0, jarray.Count);
               }

               sprites[x] = Resources.Load<Sprite>(jarray[rand].ToString() + "_Bubble");
               itemsPicked[rand] = true;
          }

          env.characterSprites = sprites;


          // Remove then insert at the same index keeps the list order while swapping in the edited
          // struct.
          environments.RemoveAt(i);

          environments.Insert(i, env);
     }

     public List<Environments> GetEnvironments()
     { 
          return environments;
     }

     public List<int> GetUserEnvironments()
     {
          return userEnvironments;
     }

     public List<Players> GetPlayers()
     {
          return players;
     }

     /// <summary>
     /// `expLevels` is indexed by level-1, so level 1 reads entry 0; `GetNextLevelBonus` reads the
     /// entry for `currentLevel + 1`.
     /// </summary>
     public float GetLevelBonus()
     {
          return expLevels[currentLevel - 1].bonusScore;
     }

     public float GetNextLevelBonus()
     {
          return expLevels[currentLevel].bonusScore;
     }

     public List<int> GetUserPlayers()
     {
          return userPlayers;
     }

     public int GetCurrentPatties()
     {
          return currentPatties;
     }

     /// <summary>
     /// Writes only the "patties" key, so other saved fields keep their values.
     /// </summary>
     public void SetCurrentPatties(int p)
     {
          currentPatties = p;
          JObject save = JObject.Parse(File.ReadAllText(savePath));

          save["patties"] = currentPatties;

          File.WriteAllText(savePath, save.ToString());
     }

     /// <summary>
     /// `JObject` returns null for a missing key, so an unknown text key makes this throw a
     /// NullReferenceException.
     /// </summary>
     public string GetText(string s)
     {

          return selectedLanguageText[s].ToString();
     }

     /// <summary>
     /// Subtracts `cost` with no balance check and appends `index` to both the in-memory list and
     /// the saved array without checking for duplicates, so buying the same id twice stores it
     /// twice.
     /// </summary>
     public void BoughtItem(bool player, int cost, int index)
     {
          JObject save = JObject.Parse(File.ReadAllText(savePath));
          currentPatties -= cost;
          save["patties"] = currentPatties;
          JArray jarray = null;

          if (player)
          {
               userPlayers.Add(index);
               jarray = JArray.Parse(save["userPlayers"].ToString());
               jarray.Add(index);
               save["userPlayers"] = jarray;
          }
          else
          {
               userEnvironments.Add(index);
               jarray = JArray.Parse(save["userEnvironments"].ToString());
               jarray.Add(index);
               save["userEnvironments"] = jarray;
          }

          File.WriteAllText(savePath, save.ToString());
     }

     /// <summary>
     /// Saves the volumes but does not apply them to the audio categories; that happens only in
     /// `Start`.
     /// </summary>
     public void SaveSettings(float music, float sfx)
     {
          musicLevel = music;
          sfxLevel = sfx;

          JObject save = JObject.Parse(File.ReadAllText(savePath));
          JObject temp = JObject.Parse(save["settings"].ToString());

          temp["music"] = musicLevel;
          temp["sfx"] = sfxLevel;

          save["settings"] = temp;

          File.WriteAllText(savePath, save.ToString());
     }

     public float GetMusicLevel()
     {
          return musicLevel;
     }

     public float GetSFXLevel()
     {
          return sfxLevel;
     }

     /// <summary>
     /// Adds the game score to the current and total experience and levels up at most once per
     /// call. At level 3 with 80 points, 50 more and an `experienceNeeded` of 100 give 130, which
     /// becomes 30 at level 4. From level 100 up the current score is held at 0.
     /// </summary>
     public void SaveEXP(int score)
     {
          currentScore += (uint)score;
          totalScore += (uint)score;
          totalGamesPlayed++;

          if (currentLevel < 100)
          {
               if (currentScore >= expLevels[currentLevel - 1].experienceNeeded)
               {
                    currentScore -= expLevels[currentLevel - 1].experienceNeeded;
                    currentLevel++;
               }
          }
          else
          {
               currentScore = 0;
          }

          JObject save = JObject.Parse(File.ReadAllText(savePath));
          save["level"] = currentLevel;
          save["games_played"] = totalGamesPlayed;
          save["current_score"] = currentScore;
          save["total_score"] = totalScore;

          File.WriteAllText(savePath, save.ToString());
     }

     /// <summary>
     /// Returns the fraction of the level bar one point fills for level `currentLevel + offset`, or
     /// with `inverse` the points needed for that level; a need of 200 gives 0.005 or 200. From
     /// level 100 on the base value is 0.
     /// </summary>
     public float GetEXPIncrement(int offset, bool inverse = false)
     {
          float incr = 0;
          if (currentLevel + offset < 100)
          {
               incr = 1.0f / (float)expLevels[currentLevel - 1 + offset].experienceNeeded;
          }
          else
          {
               incr = 0;
          }

          if (!inverse)
          {
               return incr;
          }
          else
          {
               return 1.0f / incr;
          }
     }

     public int GetLevel()
     {
          return currentLevel;
     }

     public int GetCurrentEXP()
     {
          return (int)currentScore;
     }

     public int GetGamesPlayed()
     {
          return totalGamesPlayed;
     }

     public int GetLevelKrabbyPatties()
     {
          return krabbyPattyLevelBonus;
     }

     /// <summary>
     /// Finds the first unlock whose cost lies in the range the patty count has just moved through,
     /// skipping items already owned. Going from 900 to 1100 patties crosses a cost of 1000. The
     /// index is returned and stored in `currentNewUnlock`; with no match it returns -1 and leaves
     /// the stored index unchanged.
     /// </summary>
     public int GetNewUnlock(int currentKrabbyPatties, int previousKrabbyPatties)
     {
          for (int i = 0; i < unlocks.Count; i++)
          {
               if (currentKrabbyPatties >= unlocks[i].cost && previousKrabbyPatties < unlocks[i].cost)
               {
                    if (unlocks[i].type == 0)
                    {
                         if (!userPlayers.Contains(unlocks[i].id + 1))
                         {
                              currentNewUnlock = i;
                              return i;
                         }
                    }
                    if (unlocks[i].type == 1)
                    {
                         if (!userEnvironments.Contains(unlocks[i].id - 3))
                         {
                              currentNewUnlock = i;
                              return i;
                         }
                    }
               }
          }

          return -1;
     }

     public int GetCurrentNewUnlock()
     {
          return currentNewUnlock;
     }

     public void ResetCurrentNewUnlock()
     {
          currentNewUnlock = -1;
     }

     /// <summary>
     /// `index` selects the field: 0 id, 1 type, 2 name, 3 cost; any other value returns an empty
     /// string.
     /// </summary>
     public string GetUnlockInfo(int index, int unlockIndex)
     {
          if (index == 0)
          {
               return unlocks[unlockIndex].id.ToString();
          }

          if (index == 1)
          {
               return unlocks[unlockIndex].type.ToString();
          }

          if (index == 2)
          {
               return unlocks[unlockIndex].name;
          }

          if (index == 3)
          {
               return unlocks[unlockIndex].cost.ToString();
          }

          return string.Empty;
     }

     public bool IsStoreRate()
     {
          return true;
     }


     public void StartSendRatingData(int rating, string feedback, bool storeRate, string email)
     {
     }

     /// <summary>
     /// Copies live store prices into the display column only when at least three items came back,
     /// and assumes their order matches the first three `purchaseData` rows.
     /// </summary>
     public void SetGooglePrices()
     {
          if (GoogleIABEventListener.AvailableItems != null && GoogleIABEventListener.AvailableItems.Count > 2)
          {
               purchaseData[0, 1] = GoogleIABEventListener.AvailableItems[0].price;
               purchaseData[1, 1] = GoogleIABEventListener.AvailableItems[1].price;
               purchaseData[2, 1] = GoogleIABEventListener.AvailableItems[2].price;
          }
     }

     public string[,] GetPrices()
     {
          return purchaseData;
     }


     public void OpenGameCenter()
     {
          Application.OpenURL("gamecenter:/games");
     }

     /// <summary>
     /// Runs when `ScreenManager` raises its age-gate confirmation; only the "Game Center" location
     /// opens a URL.
     /// </summary>
     public void AgeGatePopupConfirmed()
     {
          string s = ScreenManager.Instance.GetAgeGateLocation();
          if (s == "Game Center")
          {
               Application.OpenURL("gamecenter:/games");
          }
     }

     public void OpenGooglePlay()
     {
     }

     public void OpenAmazonStore()
     {
          Debug.Log("Showing GameCircle Leaderboards Overlay");
     }

     public void ActivateCheats()
     {
          cheats = !cheats;
     }

     public bool GetCheats()
     {
          return cheats;
     }

     /// <summary>
     /// Raises the level with no experience change and without saving; the next `SaveEXP` writes it
     /// to the file.
     /// </summary>
     public void AddCheatLevel()
     {
          currentLevel++;
     }

     public float GetScreenOffset()
     {
          return offset;
     }

     public float GetScreenOffset2X()
     {
          return offset2X;
     }

     public float GetScreenOffset2Y()
     {
          return offset2Y;
     }

     public float GetScreenScale()
     {
          return scale;
     }

     public string GetCurrencyCode()
     {
          return currencyCode;
     }

     public void setGamePaused(bool status)
     {
          gameIsPaused = status;
     }

     public bool getGamePaused()
     {
          return gameIsPaused;
     }

     /// <summary>
     /// Reports the pending reward set by `CheckForFreeKrabbyPatties` that has not yet been paid
     /// out.
     /// </summary>
     public int GetFreeKrabbyPatties()
     {
          Debug.Log("MY AMOUNT OF NEW FREE KRABBY PATTIES IS: " + newFreeKrabbyPatties);
          return newFreeKrabbyPatties;
     }

     public void SetFreeKrabbyPatties(int myFreeKrabbyPatties)
     {
          newFreeKrabbyPatties = myFreeKrabbyPatties;
          Debug.Log("Setting newFreeKrabbyPatties to: " + newFreeKrabbyPatties);
     }

     /// <summary>
     /// The popup is given the current balance and the pending amount, and the pending amount is
     /// cleared here. This method does not change `currentPatties` or the save file.
     /// </summary>
     public void RewardFreeKrabbyPatties()
     {
          Debug.Log("REWARDING KRABBYPATTIES!!!!");
          ScreenManager.Instance.SetFreeCollectionInfo(currentPatties, newFreeKrabbyPatties);
          ScreenManager.Instance.ShowPopup("FreeCollection");
          newFreeKrabbyPatties = 0;
     }

     public string GetCountryCode()
     {
          return countryCode;
     }

     public bool GetMagnetized()
     {
          return isMagnetizing;
     }

     public void SetMagnetized(bool state)
     {
          isMagnetizing = state;
     }

     /// <summary>
     /// `language` must be a top-level key of LanguageData, because indexing a missing key returns
     /// null and the parse then throws.
     /// </summary>
     public void SetLanguage(string language)
     {
          currentLanguage = language;
          TextAsset textAsset = (TextAsset)Resources.Load("LanguageData", typeof(TextAsset));
          selectedLanguageText = JObject.Parse(textAsset.text);
          selectedLanguageText = JObject.Parse(selectedLanguageText[language].ToString());
     }

     public string GetLanguage()
     {
          return currentLanguage;
     }

     public bool GetRemoveAlpha()
     {
          return removeAlpha;
     }

     /// <summary>
     /// Each reward name maps to a fixed id or patty amount and is written to both the in-memory
     /// lists and the save; unknown names change nothing, but the file is still rewritten.
     /// </summary>
     void UnlockedReward(UpsightReward reward)
     {
          JObject save = JObject.Parse(File.ReadAllText(savePath));

          JArray jarray = null;

          switch (reward.name)
          {
               case "single_krabby_patty":
                    currentPatties += reward.quantity;
                    save["patties"] = currentPatties;
                    break;
               case "character_patrick":
                    userPlayers.Add(1);
                    jarray = JArray.Parse(save["userPlayers"].ToString());
                    jarray.Add(1);
                    save["userPlayers"] = jarray;
                    break;
               case "character_sandy":
                    userPlayers.Add(2);
                    jarray = JArray.Parse(save["userPlayers"].ToString());
                    jarray.Add(2);
                    save["userPlayers"] = jarray;
                    break;
               case "character_plankton":
                    userPlayers.Add(3);
                    jarray = JArray.Parse(save["userPlayers"].ToString());
                    jarray.Add(3);
                    save["userPlayers"] = jarray;
                    break;
               case "character_squidward":
                    userPlayers.Add(4);
                    jarray = JArray.Parse(save["userPlayers"].ToString());
                    jarray.Add(4);
                    save["userPlayers"] = jarray;
                    break;
               case "environment_jellyfishfield":
                    userEnvironments.Add(1);
                    jarray = JArray.Parse(save["userEnvironments"].ToString());
                    jarray.Add(1);
                    save["userEnvironments"] = jarray;
                    break;
          }

          File.WriteAllText(savePath, save.ToString());
     }

     /// <summary>
     /// Each product id adds the pack amount from column 0 of `purchaseData`, read with thousands
     /// separators, so "5,000" adds 5000; both discount variants of a pack pay the same amount.
     /// </summary>
     void MadePurchase(UpsightPurchase purchase)
     {
          JObject save = JObject.Parse(File.ReadAllText(savePath));

          JArray jarray = null;

          switch (purchase.productIdentifier)
          {
               case "com.brimevex.BubbleParty.krabbypatty1.discount1":
                    currentPatties += int.Parse(purchaseData[0, 0], System.Globalization.NumberStyles.AllowThousands);
                    break;
               case "com.brimevex.BubbleParty.krabbypatty1.discount2":
                    currentPatties += int.Parse(purchaseData[0, 0], System.Globalization.NumberStyles.AllowThousands);
                    break;
               case "com.brimevex.BubbleParty.krabbypatty2.discount1":
                    currentPatties += int.Parse(purchaseData[1, 0], System.Globalization.NumberStyles.AllowThousands);
                    break;
               case "com.brimevex.BubbleParty.krabbypatty2.discount2":
                    currentPatties += int.Parse(purchaseData[1, 0], System.Globalization.NumberStyles.AllowThousands);
                    break;
               case "com.brimevex.BubbleParty.krabbypatty3.discount1":
                    currentPatties += int.Parse(purchaseData[2, 0], System.Globalization.NumberStyles.AllowThousands);
                    break;
               case "com.brimevex.BubbleParty.krabbypatty3.discount2":
                    currentPatties += int.Parse(purchaseData[2, 0], System.Globalization.NumberStyles.AllowThousands);
                    break;
          }

          // Written after the switch, so an unrecognised product still rewrites the current
          // balance.
          save["patties"] = currentPatties;

          File.WriteAllText(savePath, save.ToString());
     }

     /// <summary>
     /// Stores the purchase flag that `OnApplicationPause` checks, prepares the no-connection
     /// popup, then probes the network in the background.
     /// </summary>
     public void CheckForInternet(bool IAP)
     {
          doingIAP = IAP;
          ScreenManager.Instance.SetupNoWifi(IAP);
          StartCoroutine(CheckInternet());
     }

     /// <summary>
     /// Waits for one web request to finish; any request error, not just a missing connection,
     /// shows the "NoWifi" popup.
     /// </summary>
     IEnumerator CheckInternet()
     {
          WWW www = new WWW("http://www.google.com");
          yield return www;
          Debug.Log("www.error: " + www.error);
          if (www.error != null)
          {
               ScreenManager.Instance.ShowPopup("NoWifi");
          }
     }

     public void FinishedIAP()
     {
          doingIAP = false;
     }

     /// <summary>
     /// Queries the store inventory and refreshes the displayed prices while `currencyCode` is
     /// still empty; when `Google` is off the id list is built but no query is made.
     /// </summary>
     public void CheckInternetInits()
     {
          if (currencyCode == string.Empty)
          {
               string[] ids = new string[] { "com.brimevex.BubbleParty.krabbypattypack1", "com.brimevex.BubbleParty.krabbypattypack2",
                    "com.brimevex.BubbleParty.krabbypattypack3" };
               if (Google)
               {
                    ids = new string[] { "com.brimevex.bubbleparty.krabbypattiespack1", "com.brimevex.bubbleparty.krabbypattypack2",
                         "com.brimevex.bubbleparty.krabbypattypack3" };
                    GoogleIAB.queryInventory(ids);
                    SetGooglePrices();
               }
          }
     }
}
