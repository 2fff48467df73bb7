/*
 * Turns the player into an on-duty tactical officer who works through a list of missions loaded
 * from files, with progress kept in a one-line save file. Key presses (F12 for duty, F11 for the
 * armory, F10 for the next mission, digits inside menus) change the shared MissionState, squad
 * list and menu flags. The 500 ms tick moves a mission from travelling, to arrival (where suspects
 * and hostages spawn), to completion (where the reward is paid and progress saved). The per-frame
 * handler only draws menus and status strips from that same state. The usual order is Off, then
 * OnDuty at a police department, then GoingToMissionLocation, then DuringMission, then back to
 * OnDuty on success, or Off when the player dies or the script aborts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using GTA;
using GTA.Native;
using Microsoft.DirectX.AudioVideoPlayback;
using Keys = System.Windows.Forms.Keys;

namespace NooseMod
{
    public class NooseMod : Script
    {
        // Constants
        const bool DevMode = true;
        /// <summary>
        /// Base pay per downed suspect; the completion reward divides the total by one plus the
        /// number of fallen squad members.
        /// </summary>
        const int MoneyForEachDeadSuspect = 100;
        /// <summary>
        /// Radius used both for standing at a police department (distance &lt;= 20) and for
        /// arriving at a mission location (distance &lt; 20).
        /// </summary>
        const float DistanceFromPoliceDepartment = 20.0f;
        /// <summary>
        /// Ammo given to each suspect's weapon, to each new squad member's M4 and Glock, and to
        /// both weapons chosen in the armory.
        /// </summary>
        const int AmmoAtMissionStart = 500;
        /// <summary>
        /// Subtracted per downed hostage after the suspect pay has been scaled, so a reward can
        /// fall below zero and reduce the player's money.
        /// </summary>
        const int PenaltyForDeadHostage = 50;

        /// <summary>
        /// Model hash compared against the nearest vehicle's hash for armory access, and also used
        /// to spawn the mission vehicle.
        /// </summary>
        const int Enforcer = 1911513875;

        // Main variables
        Dictionary<Weapon, int> normalWeapons = new Dictionary<Weapon, int>();
        /// <summary>
        /// Skin template captured when going on duty; it stays null until the first switch, which
        /// makes SwitchModels(false) do nothing before then.
        /// </summary>
        SkinTemplate normalSkin;
        /// <summary>
        /// Drives every branch in the tick, the key handler and the HUD; only F12, F10 through
        /// PlayMission, arrival, completion and TerminateMission change it.
        /// </summary>
        MissionState mission = MissionState.Off;
        /// <summary>
        /// Copy of suspects.Count taken on each during-mission tick so the HUD can show it between
        /// ticks.
        /// </summary>
        int suspectsLeft = 0;
        /// <summary>
        /// Room recorded at the last during-mission tick; a change moves every living mission ped
        /// into the player's new room.
        /// </summary>
        Room lastPlayerRoom;
        /// <summary>
        /// Written by the tick and read by the per-frame drawing; true when any squad member is 30
        /// or more units from the player.
        /// </summary>
        bool squadLeftBehind = false;
        /// <summary>
        /// Static so the static scaling helpers can read it; it is set once in the constructor, and
        /// every scaled value is zero before that.
        /// </summary>
        static Size Resolution;
        /// <summary>
        /// PlayMission sets this before it changes the state, so the tick and HUD can read Location
        /// and Name without a null check while travelling or during a mission.
        /// </summary>
        Mission activeMission = null;
        /// <summary>
        /// Toggled by SelectDifficulty; opened when a mission starts and closed by picking 1, 2 or
        /// 3.
        /// </summary>
        bool isSelectingDifficulty;
        Weapon primary;
        Weapon secondary;
        /// <summary>
        /// Non-null exactly while the armory preview is open; SelectWeapons uses it to decide
        /// whether to open or close.
        /// </summary>
        Camera preview;
        bool isSelectingWeapons;
        /// <summary>
        /// True when the player is within DistanceFromPoliceDepartment of any entry in
        /// PoliceDepartments, checked in array order and returning at the first match.
        /// </summary>
        bool IsAtPoliceDepartment
        {
            get
            {
                // Check if player is at police department
                foreach (Vector3 entry in PoliceDepartments)
                {
                    if ((Player.Character.Position - entry).Length() <= DistanceFromPoliceDepartment)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Adds one white garage blip per police department and records it in pdBlips, or deletes
        /// every recorded blip and empties the list.
        /// </summary>
        void ShowPdBlips(bool show)
        {
            // Show or hide blips in all police departments

            if (show)
            {
                // Show blips

                foreach (Vector3 pos in PoliceDepartments)
                {
                    Blip b = Blip.AddBlip(pos);
                    b.Icon = BlipIcon.Building_Garage;
                    b.Name = "Police department";
                    b.Friendly = true;
                    b.Color = BlipColor.White;
                    b.Display = BlipDisplay.MarkerAndMap;
                    // Recorded so that hiding can delete the blip; calling with true twice without
                    // hiding in between leaves two sets on the map.
                    pdBlips.Add(b);
                }

            }
            else
            {
                // Hide blips
                foreach (Blip b in pdBlips)
                {
                    b.Delete();
                }

                pdBlips.Clear();

            }
        }

        // Lists & arrays

        List<Mission> loadedMissions = new List<Mission>();

        /// <summary>
        /// Fixed police department points; the set_pd command writes positions to a text file but
        /// never changes this array.
        /// </summary>
        Vector3[] PoliceDepartments =   {new Vector3(85.57f, 1237.79f, 15.33f),
                      new Vector3(1234.74f, 572.99f, 38.51f),
                      new Vector3(988.30f, 1881.41f, 23.51f),
                      new Vector3(-925.71f, 1317.57f, 24.58f)};

        List<Blip> pdBlips = new List<Blip>();

        /// <summary>
        /// Read only when suspects spawn on arrival, so a change made while travelling still
        /// applies to that mission.
        /// </summary>
        Difficulty difficulty = Difficulty.Medium;

        /// <summary>
        /// Suspects that were injured or killed, moved here from suspects by the tick; the count
        /// drives the reward.
        /// </summary>
        List<Ped> deadSuspects = new List<Ped>();
        List<Ped> squad = new List<Ped>();
        /// <summary>
        /// Living hostages; downed ones move to deadHostages, and each one there costs
        /// PenaltyForDeadHostage.
        /// </summary>
        List<Ped> hostages = new List<Ped>();
        List<Ped> deadHostages = new List<Ped>();
        Random rnd = new Random();
        /// <summary>
        /// Index into loadedMissions of the last mission started; -1 makes the next F10 start index
        /// 0. LoadGame overwrites it in the constructor.
        /// </summary>
        int lastPlayedMission = -1;


        // Mission level

        Blip entryLoc;

        List<Ped> suspects = new List<Ped>();

        /// <summary>
        /// Wires up console commands, input, drawing and a 500 ms tick, then loads missions and the
        /// saved progress.
        /// </summary>
        public NooseMod()
        {
            // Any failure in this block aborts the script; only the mission-file loading has its
            // own, softer handlers.
            try
            {
                // Store game resolution
                Resolution = Game.Resolution;

                // Show PD blips
                ShowPdBlips(true);

                // Bind console commands
                BindConsoleCommand("checkup", Checkup);
                BindConsoleCommand("tripskip", TripSkip);
                BindConsoleCommand("set_pd", SetPd);
                BindConsoleCommand("set_mission", SetMissionIndex);
                BindConsoleCommand("set_difficulty", SetDifficulty);

                // Bind keys
                KeyUp += NooseMod_KeyUp;
                PerFrameDrawing += NooseMod_PerFrameDrawing;

                // Bind tick
                Interval = 500;
                // Interval was set to 500 ms just above, so mission logic runs twice a second
                // rather than every frame.
                Tick += NooseMod_Tick;

                // Load missions
                try
                {
                    // The path is relative to the working directory; if the directory is missing,
                    // the catch below shows the message and the script keeps running with no
                    // missions.
                    foreach (string missionFile in System.IO.Directory.GetFiles("scripts/NooseMod/missions"))
                    {
                        try
                        {
                            // A file whose Mission constructor throws is skipped without notice,
                            // so the printed count covers only the files that loaded.
                            loadedMissions.Add(new Mission(missionFile));
                        }
                        catch
                        {

                        }

                    }
                }
                catch (Exception ex)
                {
                    DisplayText(ex.Message);
                }

                // Update last player room
                lastPlayerRoom = Player.Character.CurrentRoom;

                // Load game
                LoadGame();

                // Reports how many mission files loaded after the failures were skipped.
                Game.Console.Print("NooseMod is running. " + loadedMissions.Count.ToString() + " mission(s) loaded");
            }
            catch (Exception ex)
            {
                // This catches failures such as LoadGame finding no save.txt, or a first line that
                // is not an integer; the Abort called here is this class's own, which also removes
                // blips and ends any mission.
                DisplayText(ex.Message);
                this.Abort();
            }
        }

        /// <summary>
        /// Moves the player next to the active mission's location; it does nothing while no mission
        /// is active.
        /// </summary>
        void TripSkip(ParameterCollection args)
        {
            // Check for console command "tripskip" - skip to mission location

            if (activeMission != null)
            {
                // The point is 9 units from the location, inside the 20-unit arrival radius, so
                // the next tick treats the player as arrived.
                Player.Character.Position = World.GetGroundPosition(activeMission.Location.Around(9));
            }
        }

        /// <summary>
        /// Appends the player's current position, plus an optional note, to PoliceDepartments.txt
        /// in the working directory.
        /// </summary>
        void SetPd(ParameterCollection args)
        {
            // Checkup for console command "set_pd"

           
            // Arguments
            String additionalInfo = "";

            // Additional info
            if (args.Count == 1) { additionalInfo = " //" + args[0]; }

            // Save PD vector
            System.IO.StreamWriter sw = new System.IO.StreamWriter("PoliceDepartments.txt", true);
            // Opened in append mode, so earlier lines are kept; exactly one argument becomes a
            // trailing " //" note, and any other count adds none.
            sw.WriteLine(Player.Character.Position.ToString() + additionalInfo);
            sw.Close();

            Game.Console.Print("Police department allocated! " + additionalInfo);

        }

        /// <summary>
        /// args[0] is matched against the Difficulty names without regard to case; a missing
        /// argument or an unknown name makes Enum.Parse or the indexer throw.
        /// </summary>
        void SetDifficulty(ParameterCollection args)
        {
            // Checkup for console command "set_difficulty"
            this.difficulty = (Difficulty)Enum.Parse(typeof(Difficulty), args[0], true);
        }



        /// <summary>
        /// Chooses which mission the next F10 starts by storing one less than the given zero-based
        /// index.
        /// </summary>
        void SetMissionIndex(ParameterCollection args)
        {
            // Checkup for console command "set_mission"

            // Arguments
            int index = int.Parse(args[0]);
            // Example: "set_mission 2" stores 1, then F10 adds one and plays loadedMissions[2].
            this.lastPlayedMission = index-1;
        }

        /// <summary>
        /// Prints the duty, mission and list state to the game console; any exception is shown on
        /// screen instead.
        /// </summary>
        void Checkup(ParameterCollection args)
        {
            // Checkup for console command "checkup"

            try
            {
                
                string activeMissionName;
                // ToString of the Mission object is printed as it is; null becomes a fixed text.
                if (activeMission != null)
                    activeMissionName = activeMission.ToString();
                else
                    activeMissionName = "No active mission";

            Game.Console.Print("NooseMod variable checkup");
            Game.Console.Print("---");
            Game.Console.Print("Is at police department: " + IsAtPoliceDepartment);

            Game.Console.Print("Last played mission: " + lastPlayedMission);
            Game.Console.Print("Loaded missions: " + loadedMissions.Count);
            Game.Console.Print("Active mission: " + activeMissionName);
            Game.Console.Print("Difficulty: " + difficulty.ToString());

            Game.Console.Print("Dead hostages: " + deadHostages.Count);
            Game.Console.Print("Dead suspects: " + deadSuspects.Count);
            Game.Console.Print("Alive hostages: " + hostages.Count);
            Game.Console.Print("Alive suspects: " + suspects.Count);
            Game.Console.Print("Squad member count: " + squad.Count);
            }
            catch (Exception ex)
            {
                DisplayText(ex.Message);
            }
        }

        /// <summary>
        /// Ends any mission and its travel: it releases or deletes the mission peds, removes the
        /// squad, restores the player's clothes and weapons, and stops the music.
        /// </summary>
        void TerminateMission()
        {
            // Terminate any ongoing mission

           

            // Decrease mission index in order to get the same mission again if the player was not successful
            if (mission == MissionState.GoingToMissionLocation || mission == MissionState.DuringMission)
                this.lastPlayedMission -= 1;
            // Rolling the index back matters only when F10 has already advanced it; example: index
            // 2, F10 makes it 3 and plays mission 3, failing sets it back to 2, and the next F10
            // retries 3.
            mission = MissionState.Off;

            // The squad is deleted here, so going back on duty through F12 spawns a fresh one.
            DeleteSquad();

            // Does nothing if the player never went on duty, because normalSkin is still null.
            SwitchModels(false);

            if (entryLoc != null)
                entryLoc.Delete();



            // Suspects are deleted outright, while hostages are only released to the game.
            foreach (Ped ped in suspects)
            {      
               ped.NoLongerNeeded();
               ped.Delete();
            }

            foreach (Ped ped in hostages)
            {
                ped.NoLongerNeeded();
            }      

            suspects.Clear();
            hostages.Clear();
            deadHostages.Clear();
            deadSuspects.Clear();
            // Stops the looping mission music if it was ever created.
            PlaySound(false);

            // Cleared last; the HUD and tick read it only while the state is not Off, which was
            // set above.
            activeMission = null;

        }

        /// <summary>
        /// Applies the same movement group to the player and to every squad member; true selects
        /// "move_player", false selects "move_m@swat".
        /// </summary>
        void SwitchMovementAnimsForSquad(bool normal)
        {
            SwitchMovementAnim(Player.Character, normal);

            foreach (Ped ped in squad)
            {
                SwitchMovementAnim(ped, normal);
            }
        }

        /// <summary>
        /// Runs every 500 ms and advances the mission state; one outer catch shows any error for
        /// 5000 ms, so a single failure does not stop later ticks.
        /// </summary>
        void NooseMod_Tick(object sender, EventArgs e)
        {
                try
                {
                    if (mission != MissionState.Off)
                    {
                        // Keeps the wanted level at zero on every tick whenever the state is not
                        // Off.
                        Player.WantedLevel = 0;
                    }
                        // Checkup for squad left behind
                        if (mission != MissionState.Off)
                        {
                            // Recomputed from scratch on each tick so the warning disappears once
                            // everyone has caught up; an empty squad gives false.
                            bool anyLeftBehind = false;

                            foreach (Ped ped in squad)
                            {
                                if ((ped.Position - Player.Character.Position).Length() >= 30)
                                {
                                    anyLeftBehind = true;
                                    break;
                                }
                            }

                            squadLeftBehind = anyLeftBehind;
                        }

                        // Checkup for player death
                        if (mission != MissionState.Off && !(Player.Character.isAlive))
                        {
                            // After TerminateMission the state is Off, so neither mission branch
                            // below runs on this tick.
                            DisplayText("Failure.");
                            TerminateMission();
                        }

                        // Go to mission location
                        if (mission == MissionState.GoingToMissionLocation)
                        {

                            // Arrival uses the same 20-unit radius as the police departments.
                            if ((Player.Character.Position - activeMission.Location).Length() < DistanceFromPoliceDepartment)
                            {
                                // On location

                                mission = MissionState.DuringMission;

                                if (entryLoc != null)
                                    entryLoc.Delete();

                                // Force all squad members to assume normal playing speed
                                SwitchMovementAnimsForSquad(false);

                                // Clear random dead suspect list
                                deadSuspects.Clear();

                                // One suspect spawns per location listed by the mission;
                                // difficulty is read here, at arrival, not when F10 was pressed.
                                foreach (Vector3 pedLoc in activeMission.SuspectLocations)
                                {
                                    // Create suspect
                                    Ped suspectPed = World.CreatePed(pedLoc, Gender.Male);

                                    // Hard mode or especilially Easy mode stuff!
                                    if (difficulty == Difficulty.Easy)
                                    {
                                        // Easy
                                        Blip b = suspectPed.AttachBlip();
                                        b.Color = BlipColor.Red;

                                        // Stored on the ped so the death check can find and delete
                                        // it; Medium and Hard suspects have none, which the later
                                        // null check covers.
                                        suspectPed.SetMetadata<Blip>("blip", true, b);
                                        suspectPed.Health = 50;
                                        suspectPed.MaxHealth = 50;
                                    }
                                    else if (difficulty == Difficulty.Hard)
                                    {
                                        // Hard
                                        suspectPed.Armor = 100;
                                    }
                                    
                                    // The Criminal group and its hate toward the Player group, set
                                    // just below, make suspects fight the player and the squad.
                                    suspectPed.SetPathfinding(true, true, true);

                                    // Equip weapons
                                    suspectPed.Weapons.FromType(GetRandomWeapon()).Ammo = AmmoAtMissionStart;


                                    suspectPed.RelationshipGroup = RelationshipGroup.Criminal;
                                    suspectPed.ChangeRelationship(RelationshipGroup.Player, Relationship.Hate);

                                    suspectPed.Enemy = true;

                                    // Assume guard position
                                    suspectPed.Task.GuardCurrentPosition();

                                    // Add ped to ped list
                                    suspects.Add(suspectPed);
                                }


                                // Hostages get no weapon or relationship changes; on Easy they get
                                // a white blip stored the same way as the suspects' blips.
                                foreach (Vector3 pedLoc in activeMission.HostageLocations)
                                {
                                    // Create hostage
                                    Ped hostagePed = World.CreatePed(pedLoc);

                                    if (difficulty == Difficulty.Easy)
                                    {
                                        Blip b = hostagePed.AttachBlip();
                                        b.Color = BlipColor.White;
                                        b.Icon = BlipIcon.Building_School;

                                        hostagePed.SetMetadata<Blip>("blip", true, b);
                                    }


                                    hostagePed.Task.HandsUp(-1);

                                    // Add ped to list
                                    hostages.Add(hostagePed);
                                }

                                // Shown once, at the moment of arrival, together with the start of
                                // the looping music.
                                DisplayText("Eliminate all threats and watch for the hostages. Good luck.");
                                PlaySound(true);
                            }
                        }

                        // Process mission
                        else if (mission == MissionState.DuringMission)
                        {

                            // Swallows every exception in mission processing, so a bad ped only
                            // skips the rest of this tick without reporting it.
                            try
                            {

                            // Process peds

                            bool dirtyRoom = false;

                            // Rooms are reassigned only on ticks where the player's room has
                            // changed, not on every tick.
                            if (Player.Character.CurrentRoom != lastPlayerRoom)
                            {
                                lastPlayerRoom = Player.Character.CurrentRoom;
                                dirtyRoom = true;
                            }

                            // Iterates over a copy because downed suspects are removed from the
                            // live list inside the loop.
                            foreach (Ped ped in suspects.ToArray())
                            {
                                // Update suspect room
                                if (dirtyRoom)
                                {
                                    ped.CurrentRoom = Player.Character.CurrentRoom;
                                }

                                // Injured counts as down as well as dead, so a suspect can
                                // complete the mission without dying.
                                if (ped.isInjured || ped.isDead)
                                {
                                    // Add to dead suspects, remove from suspects
                                    suspects.Remove(ped);
                                    deadSuspects.Add(ped);
                                    Blip b = ped.GetMetadata<Blip>("blip");

                                    if (b != null)
                                        b.Delete();

                                    continue;
                                }
                            }

                            foreach (Ped ped in hostages.ToArray())
                            {
                                // Update hostage room
                                if (dirtyRoom)
                                {
                                    ped.CurrentRoom = Player.Character.CurrentRoom;
                                }

                                if (ped.isInjured || ped.isDead)
                                {
                                    // Add to dead hostages, remove from hostages
                                    hostages.Remove(ped);
                                    deadHostages.Add(ped);
                                    Blip b = ped.GetMetadata<Blip>("blip");

                                    if (b != null)
                                        b.Delete();

                                    continue;
                                }
                            }

                            // Checkup
                            suspectsLeft = suspects.Count;

                            // Success when no suspect is standing; hostage losses only lower the
                            // reward and never fail the mission.
                            if (suspectsLeft == 0)
                            {


                                // Mission accomplished

                                // Fade out all dead suspects
                                foreach (Ped ped in deadSuspects)
                                {
                                    ped.NoLongerNeeded();
                                }

                                // Release all hostages
                                foreach (Ped ped in hostages)
                                {
                                    ped.NoLongerNeeded();
                                }

                                // Count down dead squad members
                                int deadSquadMembers = 0;

                                // Counted before SpawnSquad, which removes the downed members from
                                // the list and would hide them.
                                foreach (Ped ped in squad)
                                {
                                    if (ped.isDead || ped.isInjured) 
                                        deadSquadMembers++;
                                }

                                // Heals the survivors and refills the squad to three before the
                                // player goes back on duty.
                                SpawnSquad();

                                // Example: 5 downed suspects, 1 fallen officer and 1 dead hostage
                                // give round(5*100*(1/2)) - 50 = 200; with 3 fallen officers and 2
                                // hostages it would be round(500/4) - 100 = 25.
                                int reward = (int)Math.Round(deadSuspects.Count * MoneyForEachDeadSuspect * (1 / (deadSquadMembers + 1f)), 0) - (deadHostages.Count*PenaltyForDeadHostage);

                                Player.Money += reward;

                                int hostagesDown = deadHostages.Count;

                                // Cleanup
                                deadSuspects.Clear();
                                deadHostages.Clear();
                                hostages.Clear();
                                suspects.Clear();

                                SwitchMovementAnimsForSquad(true);
                                // Back to OnDuty, not Off, so F10 can start the next mission at
                                // once.
                                mission = MissionState.OnDuty;

                                Player.Character.Armor = 100;
                                Player.Character.Health = 100;

                                DisplayText("Mission accomplished! Officers down: " + deadSquadMembers.ToString() + ", hostages down: " + hostagesDown.ToString() + ". Reward: $" + reward.ToString() + ".");
                                // Saves lastPlayedMission, which now points at the mission just
                                // finished, so a reload continues with the next one.
                                SaveGame();

                                PlaySound(false);
                                PlayFinishedMissionSound();

                            }
                            }
                            catch { }
                        }
            }
                catch (Exception ex)
                {
                    Game.DisplayText(ex.Message, 5000);
                }
            }

        /// <summary>
        /// Triggers the game's mission-complete audio; it runs after the looping music has been
        /// stopped.
        /// </summary>
        void PlayFinishedMissionSound()
        {
            Function.Call("TRIGGER_MISSION_COMPLETE_AUDIO", new Parameter[] {1});
        }

        #region Drawing

        /// <summary>
        /// Converts a fraction of the screen width to pixels; example: 0.01 at 1280 wide gives
        /// 12.8.
        /// </summary>
        public static float GetXScaling(float oldScale)
        {
            return Resolution.Width * oldScale;
        }

        /// <summary>
        /// Converts a fraction of the screen height to pixels; example: 0.07 at 720 high gives
        /// 50.4.
        /// </summary>
        public static float GetYScaling(float oldScale)
        {
            return Resolution.Height * oldScale;
        }

        /// <summary>
        /// Scales X and Width by the screen width and Y and Height by the screen height; (0, 0.07,
        /// 0.3, 0.67) at 1280x720 becomes (0, 50.4, 384, 482.4).
        /// </summary>
        public static RectangleF GetScaling(RectangleF oldStyle)
        {
            return new RectangleF(oldStyle.X * Resolution.Width, oldStyle.Y * Resolution.Height, oldStyle.Width * Resolution.Width, oldStyle.Height * Resolution.Height);
        }

        /// <summary>
        /// Draws only from state that the tick and key handlers set; the weapon menu takes the
        /// place of the difficulty menu when both flags are set.
        /// </summary>
        void NooseMod_PerFrameDrawing(object sender, GraphicsEventArgs e)
        {
            // PFD for menu, hud display etc.
 
            #region PFDImplementation
                       
			if (isSelectingWeapons)
			{
                // Weapon selection menu
                string[] strs = {"Primary",
                                 "1. MP5",
                                 "2. M4",
                                 "3. AK47",
                                 "4. Shotgun Beretta",
                                 "5. Shotgun",
                                 "6. PSG1",
                                 "7. M40A1",
                                 "Secondary",
                                 "8. Desert Eagle",
                                 "9. Glock",
                                 "Selected:",
                                 "Pri: " + GetWeaponName(primary),
                                 "Sec: " + GetWeaponName(secondary)
                                };

                GTA.Graphics graphics = e.Graphics;

                // A half-transparent black panel behind the 14 menu lines, from 0.07 down to 0.74
                // of the screen height.
                graphics.DrawRectangle(GetScaling(new RectangleF(0, 0.07f, 0.3f, 0.67f)), Color.FromArgb(128, Color.Black));

                // The rows step by 0.04, so the 14th line starts at 0.07 + 13 * 0.04 = 0.59 of the
                // screen height.
                float y = 0.07f;

                foreach (string str in strs)                
                {

                    graphics.DrawText(str, GetXScaling(0.01f), GetYScaling(y));
                    y+=0.04f;
                }

            }
            else if (isSelectingDifficulty)
            {
                // Difficulty select menu
                string[] strs = {"Select difficulty",
                                 "1. Easy",
                                 "2. Medium",
                                 "3. Hard"};

                GTA.Graphics graphics = e.Graphics;

                graphics.DrawRectangle(GetScaling(new RectangleF(0, 0.07f, 0.3f, 0.3f)), Color.FromArgb(128, Color.Black));

                float y = 0.07f;

                foreach (string str in strs)
                {

                    graphics.DrawText(str, GetXScaling(0.01f), GetYScaling(y));
                    y += 0.04f;
                }
            }
            // A status strip across the top 5% of the screen, half the width; activeMission is set
            // whenever either of these states holds.
            if (mission == MissionState.GoingToMissionLocation)
            {
                e.Graphics.DrawRectangle(GetScaling(new RectangleF(0, 0, 0.5f, 0.05f)), Color.FromArgb(128, 0, 0, 0)); 
                e.Graphics.DrawText(activeMission.Name, GetXScaling(0.01f), GetYScaling(0.01f)); 
            }
            else if (mission == MissionState.DuringMission)
            {
                e.Graphics.DrawRectangle(GetScaling(new RectangleF(0, 0, 0.5f, 0.05f)), Color.FromArgb(128, 0, 0, 0));
                // suspectsLeft updates only on ticks, so the number can lag a kill by up to half a
                // second.
                e.Graphics.DrawText(activeMission.Name + ", remaining suspects: " + suspectsLeft.ToString(), GetXScaling(0.01f), GetYScaling(0.01f)); 
            }

            // Draw squad left behind

            if (squadLeftBehind && mission != MissionState.Off)
            {
                // A red strip directly below the status strip, shown whenever the tick has flagged
                // a straggler during any on-duty state.
                e.Graphics.DrawRectangle(GetScaling(new RectangleF(0, 0.05f, 0.5f, 0.05f)), Color.FromArgb(128, 255, 0, 0)); 
                e.Graphics.DrawText("You are leaving your squad behind!", GetXScaling(0.01f), GetYScaling(0.07f)); 
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Picks evenly from 8 weapons, because rnd.Next with an upper bound of 8 returns 0 through
        /// 7; sniper rifles are never chosen.
        /// </summary>
        Weapon GetRandomWeapon()
        {
            // Return random weapon using random passed to NooseMod constructor

            // Create default array
            Weapon[] weapons = { Weapon.Rifle_AK47, Weapon.Rifle_M4, Weapon.Shotgun_Basic, Weapon.Shotgun_Baretta, Weapon.SMG_MP5, Weapon.SMG_Uzi, Weapon.Handgun_DesertEagle, Weapon.Handgun_Glock };

            return weapons[rnd.Next(0, weapons.Length)];
        }

        /// <summary>
        /// Gives the short menu name for the armory weapons; any other value falls back to its enum
        /// name, so SMG_Uzi shows as "SMG_Uzi".
        /// </summary>
        string GetWeaponName(Weapon w)
        {
            // Return name of weapon

            switch (w)
            {
                case Weapon.SMG_MP5:
                    return "MP5";
                case Weapon.Rifle_M4:
                    return "M4";
                case Weapon.Rifle_AK47:
                    return "AK47";
                case Weapon.Shotgun_Baretta:
                    return "Shotgun Beretta";
                case Weapon.Shotgun_Basic:
                    return "Shotgun";
                case Weapon.SniperRifle_Basic:
                    return "PSG1";
                case Weapon.SniperRifle_M40A1:
                    return "M40A1";
                case Weapon.Handgun_DesertEagle:
                    return "Desert Eagle";
                case Weapon.Handgun_Glock:
                    return "Glock";
                case Weapon.Unarmed:
                    return "Unarmed";
                default:
                    return w.ToString();
            }
        }


        #region KeyUp
        /// <summary>
        /// One else-if chain handles all keys, so each release triggers at most one action, and the
        /// earlier branches win.
        /// </summary>
        void NooseMod_KeyUp(object sender, GTA.KeyEventArgs e)
        {
            #region Duty

            // Going on or off duty requires being at a police department and is refused during
            // travel or a mission.
            if (e.Key == Keys.F12)
            {
                // Complete mission/switch to duty
                if (IsAtPoliceDepartment)
                {
                    if (mission == MissionState.Off)
                    {
                        // Turn on duty
                        Game.FadeScreenOut(1000, false);
                        // The state is set before SwitchModels and SpawnSquad, and the screen
                        // stays faded while the model and squad change.
                        mission = MissionState.OnDuty;
                        SwitchModels(true);
                        Player.Character.WantedByPolice = false;
                        Player.Character.RelationshipGroup = RelationshipGroup.Cop;
                        SpawnSquad();
                        // A zero multiplier together with the Cop group keeps the player free of
                        // wanted levels while on duty; going off duty sets it back to 1.
                        Game.WantedMultiplier = 0f;
                        Player.WantedLevel = 0;
                        DisplayText("Welcome on duty.");
                        Game.FadeScreenIn(1000, false);
                        
                    }
                    else if (mission == MissionState.OnDuty)
                    {
                        // The squad is deleted and the clothes and weapons are restored behind the
                        // fade.
                        Game.FadeScreenOut(1000, false);
                        // Turn off duty
                        mission = MissionState.Off;

                        DeleteSquad();

                        SwitchModels(false);


                        Player.Character.WantedByPolice = true;
                        Player.Character.RelationshipGroup = RelationshipGroup.Player;
                        Game.WantedMultiplier = 1f;
                        Game.FadeScreenIn(1000, false);

                    }
                    else
                    {

                        DisplayText("You must finish your mission first!");
                    }
                }
                else
                {
                    DisplayText("You need to be at police department to go on/off duty.");
                }

            }

            #endregion

            #region Weapon Selector

            else if (e.Key == Keys.F11)
            {
                // Call weapon selector
                if (mission == MissionState.Off)
                {
                    // The armory needs any on-duty state, including during a mission, plus a
                    // police department or an Enforcer within 3 units.
                    DisplayText("You need to be on duty to access the armory.");
                }
                else if (IsAtPoliceDepartment || GetEnforcerArmoryState())
                {
					// Call weapon selector
					SelectWeapons();
                }
                else
                {
                    DisplayText("You need to be at police department or close to Enforcer to access the armory.");
                }
            }


            else if (e.Key == Keys.D1 && isSelectingWeapons)
            {
                // Digits preview weapons only while the armory is open; this part of the chain
                // comes before the difficulty digits, so with both menus open 1 to 3 land here.
                PreviewWeapon(Weapon.SMG_MP5);
            }
            else if (e.Key == Keys.D2 && isSelectingWeapons)
            {
                PreviewWeapon(Weapon.Rifle_M4);
            }
            else if (e.Key == Keys.D3 && isSelectingWeapons)
            {
                PreviewWeapon(Weapon.Rifle_AK47);
            }
            else if (e.Key == Keys.D4 && isSelectingWeapons)
            {
                PreviewWeapon(Weapon.Shotgun_Baretta);
            }
            else if (e.Key == Keys.D5 && isSelectingWeapons)
            {
                PreviewWeapon(Weapon.Shotgun_Basic);
            }
            else if (e.Key == Keys.D6 && isSelectingWeapons)
            {
                PreviewWeapon(Weapon.SniperRifle_Basic);
            }
            else if (e.Key == Keys.D7 && isSelectingWeapons)
            {
                PreviewWeapon(Weapon.SniperRifle_M40A1);
            }
            else if (e.Key == Keys.D8 && isSelectingWeapons)
            {
                PreviewWeapon(Weapon.Handgun_DesertEagle);
            }
            else if (e.Key == Keys.D9 && isSelectingWeapons)
            {
                PreviewWeapon(Weapon.Handgun_Glock);
            }

            #endregion

            else if (e.Key == Keys.F10)
            {
                // Call mission selector
                if (mission == MissionState.Off)
                {
                    DisplayText("You need to be on duty to play mission.");
                    return;
                }
                else if (mission == MissionState.DuringMission || mission == MissionState.GoingToMissionLocation)
                {
                    DisplayText("You are already on mission.");
                    return;
                }

                // Example with 3 missions loaded: index 2 becomes 3, which is out of range, so it
                // wraps to -1 and the next F10 plays mission 0.
                lastPlayedMission++;

                if (lastPlayedMission >= loadedMissions.Count)
                {
                    lastPlayedMission = -1;

                    DisplayText("Congratulations! You have completed all NooseMod missions! Press F10 to play again.");
                    return;
                }
                else
                {
                    // PlayMission repeats the Off check already done above and then starts travel.
                    PlayMission(loadedMissions[lastPlayedMission]);
                }
            }

            #region Difficulty Selector

            else if (e.Key == Keys.D1 && isSelectingDifficulty)
            {
                // Each choice also toggles the menu closed through SelectDifficulty.
                difficulty = Difficulty.Easy;
                DisplayText("Easy");
                SelectDifficulty();
            }
            else if (e.Key == Keys.D2 && isSelectingDifficulty)
            {
                difficulty = Difficulty.Medium;
                DisplayText("Medium");
                SelectDifficulty();
            }
            else if (e.Key == Keys.D3 && isSelectingDifficulty)
            {
                difficulty = Difficulty.Hard;
                DisplayText("Hard");
                SelectDifficulty();
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// True when the vehicle closest to the player within 3 units has the Enforcer model hash;
        /// no vehicle gives false.
        /// </summary>
        bool GetEnforcerArmoryState()
        {
            Vehicle veh = World.GetClosestVehicle(Player.Character.Position, 3);
             if (veh != null)
            {
                if (veh.Model.Hash == Enforcer)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the first line of save.txt as an integer; a missing file or a non-numeric line
        /// throws into the constructor's catch.
        /// </summary>
        void LoadGame()
        {
           
                //SAVE FORMAT
                //Line one - lastPlayedMission

                System.IO.StreamReader sr = new StreamReader("scripts/NooseMod/save.txt");

                this.lastPlayedMission = int.Parse(sr.ReadLine());
                sr.Close();
        }

        /// <summary>
        /// Overwrites save.txt with the single line that LoadGame expects.
        /// </summary>
        void SaveGame()
        {
            System.IO.StreamWriter sw = new StreamWriter("scripts/NooseMod/save.txt");
            sw.WriteLine(lastPlayedMission.ToString());
            sw.Close();
        }
            
        /// <summary>
        /// A toggle rather than an open call; PlayMission uses it to show the menu, and each digit
        /// choice uses it to hide the menu.
        /// </summary>
        void SelectDifficulty()
        {
            isSelectingDifficulty = !isSelectingDifficulty;
        }

        /// <summary>
        /// Starts travel to a mission: it sets the time of day, ensures an Enforcer exists, adds a
        /// routed blip and opens the difficulty menu.
        /// </summary>
        void PlayMission(Mission m)
        {

            if (mission == MissionState.Off)
            {
                DisplayText("You need to be on duty in order to play mission.");
                return;
            }

            Game.FadeScreenOut(1000, false);
            // The time of day changes while the screen is faded out.
            World.CurrentDayTime = m.MissionTime;
            Game.FadeScreenIn(1000, false);

            activeMission = m;

            // Spawn enforcer

            if (lastEnforcer == null)
            {
                // A new Enforcer spawns only if none was ever spawned or the last one no longer
                // exists; an existing one is reused however far away it is.
                SpawnEnforcer();
            }
            else if (lastEnforcer != null && lastEnforcer.Exists() == false)
            {
                SpawnEnforcer();
            }
            // Mission level

            mission = MissionState.GoingToMissionLocation;
            // A blue blip with an active route to the mission location; it is kept in entryLoc so
            // arrival or termination can delete it.
            Blip b = Blip.AddBlip(m.Location);
            b.Name = m.Name;
            b.RouteActive = true;
            b.Color = BlipColor.Blue;

            entryLoc = b;

            SelectDifficulty();

        }

        /// <summary>
        /// The most recently spawned Enforcer; it is kept only to check Exists before spawning
        /// another.
        /// </summary>
        Vehicle lastEnforcer = null;

        /// <summary>
        /// Spawns the Enforcer on the nearest street position to the player, with a cyan police
        /// blip.
        /// </summary>
        void SpawnEnforcer()
        {

            Vehicle v = World.CreateVehicle(new Model(Enforcer), World.GetNextPositionOnStreet(Player.Character.Position));
            v.MakeProofTo(true, false, false, false, true);
            Blip b = v.AttachBlip();
            b.Icon = BlipIcon.Police;
            b.Color = BlipColor.Cyan;
            v.Wash();

            lastEnforcer = v;
            // Handed back to the game, so it may be removed later, which the Exists check in
            // PlayMission detects.
            v.NoLongerNeeded();
        }

        /// <summary>
        /// Drops downed members, heals and re-armors the rest, then spawns new officers until the
        /// squad has three.
        /// </summary>
        void SpawnSquad()
        {
            // Spawn weapon officers

            foreach (Ped ped in squad.ToArray())
            {
                // Census
                if (ped.isDead || ped.isInjured)
                {
                    squad.Remove(ped);
                    ped.NoLongerNeeded();
                }
                else
                {
                    ped.Health = 100;
                    ped.Armor = 100;

                    Function.Call("SET_CHAR_PROP_INDEX", new Parameter[] { ped, 0, 2 });
                }
            }

            // Example: 2 survivors give limit 1, so one officer spawns with i = 0 and selects the
            // M4, whatever post the fallen member had.
            if (squad.Count >= 3) { return; }

            int limit = 3 - squad.Count;

            for (int i = 0; i < limit; i++)
            {
                Ped p = World.CreatePed(new Model("M_Y_SWAT"), Player.Character.Position.Around(3));

                p.CurrentRoom = Player.Character.CurrentRoom;

                SwitchMovementAnim(p, true);

                Function.Call("SET_CHAR_PROP_INDEX", new Parameter[] { p, 0, 2 });

                p.Weapons.AssaultRifle_M4.Ammo = AmmoAtMissionStart;
                p.Weapons.Glock.Ammo = AmmoAtMissionStart;

                p.Armor = 100;

                Weapon w;

                // The weapon depends on the loop index, so the first new officer in each call
                // selects the M4, the second the MP5 and any later one the AK47.
                if (i == 0)
                {
                    w = Weapon.Rifle_M4;
                }
                else if (i == 1)
                {
                    w = Weapon.SMG_MP5;
                }
                else
                {
                    w = Weapon.Rifle_AK47;
                }

                p.Weapons.Select(w);

                p.ChangeRelationship(RelationshipGroup.Player, Relationship.Companion);
                p.DuckWhenAimedAtByGroupMember = true;
                p.WantedByPolice = false;
                p.PriorityTargetForEnemies = true;
                p.RelationshipGroup = RelationshipGroup.Cop;
                p.WillUseCarsInCombat = false;
                p.WillFlyThroughWindscreen = true;
                p.WillDoDrivebys = false;
                p.SetPathfinding(true, true, true);

                Blip b = p.AttachBlip();
                b.Color = BlipColor.Green;

                squad.Add(p);
                // Joined to the player's group as well as listed in squad, so DeleteSquad must
                // clear both.
                Player.Group.AddMember(p, true);
            }
        }

        /// <summary>
        /// Empties the player's group first, then deletes every listed officer and clears the list.
        /// </summary>
        void DeleteSquad()
        {
            // Remove group members

            Player.Group.RemoveAllMembers();


            foreach (Ped ped in squad)
            {
                ped.NoLongerNeeded();
                ped.Delete();
            }

            squad.Clear();
        }

        /// <summary>
        /// Joins the ToString of each argument without separators and prints the result at once
        /// through the game's text native; a null argument throws.
        /// </summary>
        void DisplayText(params object[] text)
        {
            StringBuilder sb = new StringBuilder();

            foreach (object o in text)
            {
                sb.Append(o.ToString());
            }

            Function.Call("PRINT_STRING_WITH_LITERAL_STRING_NOW",new Parameter[] {new Parameter("STRING"),new Parameter(sb.ToString()),new Parameter(4000), new Parameter(1)});
        }

       

        /// <summary>
        /// Re-arms the player with only the previewed weapon, with 1 round, and records it as the
        /// primary or secondary choice.
        /// </summary>
        void PreviewWeapon(Weapon w)
        {
            // Preview weapon

            // Equip weapon
            Player.Character.Weapons.RemoveAll();
            Player.Character.Weapons.FromType(w).Ammo = 1;
            Player.Character.Weapons.Select(w);

            // Store weapon
            if (w == Weapon.Handgun_Glock || w == Weapon.Handgun_DesertEagle)
            {
                // Only the Glock and Desert Eagle count as secondary; every other previewed weapon
                // replaces the primary.
                secondary = w;
            }
            else
            {
                primary = w;
            }
        }

        #region Mission <-> Duty

        /// <summary>
        /// Swaps between the player's own skin and weapons and the swat model with armor; the
        /// position is frozen and the room is kept across the swap.
        /// </summary>
        void SwitchModels(bool noose)
        {
            // Switch normal clothes to noose clothes

            // Never on duty: nothing to restore
            if (normalSkin == null && !noose) { return; }

            // The room is read before the model change and written back after it.
            Room r = Player.Character.CurrentRoom;

            Player.Character.FreezePosition = true;


            if (noose)
            {
                // To noose uniform
                GivePlayerWeapons(false);

                // Weapons are backed up and the skin captured while the original model is still in
                // place, before Player.Model changes.
                normalSkin = Player.Skin.Template;

                Player.Model = new Model("M_Y_SWAT");

                SetComponentModel(Player.Character, 0,0,0);

                Function.Call("SET_CHAR_PROP_INDEX", new Parameter[] { Player.Character, 0, 2 });

                Player.Character.Armor = 100;
            }
            else
            {
                // To normal uniform
                Player.Model = new Model("PLAYER");
                // normalSkin is not cleared after it is restored, so the guard above only stops a
                // restore before the first duty switch.
                Player.Skin.Template = normalSkin;
                GivePlayerWeapons(true);
            }

            Player.Character.CurrentRoom = r;

            SwitchMovementAnim(Player.Character, true);

            Player.Character.FreezePosition = false;           
        }

        #endregion

        // Visual and sound stuff,
        Audio aud = null;

        /// <summary>
        /// Hides the base Abort, so calls made through this class also remove the police department
        /// blips and end any mission before the script stops.
        /// </summary>
        public new void Abort()
        {
            // On unload
            ShowPdBlips(false);
            TerminateMission();
            base.Abort();
        }

        /// <summary>
        /// Hides the squad while the armory camera is up and shows it again when the camera closes.
        /// </summary>
        void SwitchSquadVisibility(bool visible)
        {
            // Hide/show squad
            foreach (Ped ped in squad)
            {
                ped.Visible = visible;
            }
        }

        /// <summary>
        /// A toggle: the first call opens a camera preview with a weapon animation, and the second
        /// closes it and issues the selected loadout.
        /// </summary>
        void SelectWeapons()
        {
            if (preview == null)
            {
                SwitchSquadVisibility(false);

                // Start preview
				Camera c = new Camera();
                preview = c;
				
                // The camera sits at a point about 1 unit from the player, and the player turns
                // toward that point, so the animation plays facing the camera.
                Vector3 p = Player.Character.Position.Around(1f);

                c.Position = p;
                c.Activate();
				
				TaskSequence sequence = new TaskSequence();
				
				sequence.AddTask.TurnTo(p);
				// The animation stays in its end frame until ClearAllImmediately runs when the
				// preview closes.
				sequence.AddTask.PlayAnimation(new AnimationSet("playidles_std"),"gun_cock_weapon",8f, AnimationFlags.StayInEndFrame);
				sequence.Perform(Player.Character);
				
                c.LookAt(Player.Character);
                isSelectingWeapons = true;
            }
            else
            {
                SwitchSquadVisibility(true);

                // Normalize character
                Player.Character.Task.ClearAllImmediately();

                // Hide camera
                preview.Deactivate();
                preview.Delete();
                preview = null;

                isSelectingWeapons = false;

                // Equip weapons
                Player.Character.Weapons.RemoveAll();
                // Replaces the 1-round preview weapon with the chosen primary and secondary at 500
                // rounds each, plus 3 grenades.
                Player.Character.Weapons.FromType(primary).Ammo = AmmoAtMissionStart;
                Player.Character.Weapons.FromType(secondary).Ammo = AmmoAtMissionStart;
                Player.Character.Weapons.Grenades.Ammo = 3;
            }
        }

        /// <summary>
        /// Sets the ped's movement animation group through the native call.
        /// </summary>
        void SwitchMovementAnim(Ped ped, bool normal)
        {
            // Switch berween swat and player movement animations
            if (normal)
            {
                Function.Call("SET_ANIM_GROUP_FOR_CHAR", new Parameter[] { ped, "move_player" });
            }
            else
            {
                Function.Call("SET_ANIM_GROUP_FOR_CHAR", new Parameter[] { ped, "move_m@swat" });

            }
        }

        /// <summary>
        /// Thin wrapper over the component-variation native; SwitchModels uses it with component 0,
        /// model 0, texture 0.
        /// </summary>
        void SetComponentModel(Ped ped, int component, int model, int texture)
        {
            Function.Call("SET_CHAR_COMPONENT_VARIATION", new Parameter[] {ped, component, model, texture});
        } 



        /// <summary>
        /// The music file is loaded on the first play and reused afterwards; stopping does nothing
        /// if it was never loaded.
        /// </summary>
        void PlaySound(bool play)
        {
            if (play)
            {
                if (aud == null)
                {
                    aud = Audio.FromFile("scripts/NooseMod/sounds/epilogue.wma");
                    // Registered once, with the creation, so the looping handler is not added
                    // again on later plays.
                    aud.Ending += new EventHandler(aud_Ending);
                }
                aud.Play();
            }
            else if (aud != null)
            {
                aud.Stop();
            }
        }

        /// <summary>
        /// false records every listed weapon with ammo above zero and strips the player; true gives
        /// those weapons back and clears the record.
        /// </summary>
        void GivePlayerWeapons(bool give)
        {

            // Weapon possesion summary
        
            if (!give)
            {
            // Backup current weapons

            Weapon[] weaponTypes = {Weapon.Handgun_DesertEagle,Weapon.Handgun_Glock,Weapon.Melee_BaseballBat,Weapon.Melee_Knife,Weapon.Melee_PoolCue,Weapon.Rifle_AK47,Weapon.Rifle_M4,Weapon.Shotgun_Basic,Weapon.Shotgun_Baretta,Weapon.SMG_MP5,Weapon.SMG_Uzi,Weapon.SniperRifle_Basic,Weapon.SniperRifle_M40A1,Weapon.Thrown_Grenade,Weapon.Thrown_Molotov};

            // A fresh dictionary on each backup, so weapons from an earlier duty shift never carry
            // over.
            normalWeapons = new Dictionary<Weapon,int>();

            foreach (Weapon weapon in weaponTypes)
            {
                int ammo = Player.Character.Weapons.FromType(weapon).Ammo;

                if (ammo > 0)
                {
                    normalWeapons.Add(weapon, ammo);
                }
            }

            // Remove all weapons
                Player.Character.Weapons.RemoveAll();
            }
            else
            {
                // Give back (restore)
                if (normalWeapons == null) { return; }
                
                foreach (KeyValuePair<Weapon,int> weaponAmmo in normalWeapons)
                {
                    if (weaponAmmo.Value > 0) { Player.Character.Weapons.FromType(weaponAmmo.Key).Ammo = weaponAmmo.Value; }
                }

                // Set to null so that a second restore without a new backup returns early.
                normalWeapons = null;
            }
        }

        /// <summary>
        /// Rewinds the music to its start and plays it again when it ends, which makes it loop
        /// until PlaySound(false) stops it.
        /// </summary>
        void aud_Ending(object sender, EventArgs e)
        {
            aud.SeekCurrentPosition(0, SeekPositionFlags.AbsolutePositioning);
            aud.Play();
        }
    }
}
