// Stand-in for ScriptHookDotNet's peds and player (namespace GTA): state in memory, no AI.
using System;
using System.Collections.Generic;

namespace GTA
{
    public class Ped
    {
        readonly Dictionary<string, object> metadata = new Dictionary<string, object>();
        readonly int number;
        bool deleted;

        internal Ped(int number, Vector3 position)
        {
            this.number = number;
            Position = position;
        }

        public Vector3 Position { get; set; }
        public int Health { get; set; } = 100;
        public int MaxHealth { get; set; } = 100;
        public int Armor { get; set; }
        public bool isDead { get { return Health <= 0; } }
        /// <summary>
        /// In this stub a ped is injured only when dead, at health 0 or below; in the game, a
        /// downed ped can count as injured while still alive.
        /// </summary>
        public bool isInjured { get { return Health <= 0; } }
        public bool isAlive { get { return !isDead; } }
        public Room CurrentRoom { get; set; }
        public RelationshipGroup RelationshipGroup { get; set; }
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public Tasks Task { get; } = new Tasks();

        public bool Enemy { get; set; }
        public bool WantedByPolice { get; set; } = true;
        public bool DuckWhenAimedAtByGroupMember { get; set; }
        public bool PriorityTargetForEnemies { get; set; }
        public bool WillUseCarsInCombat { get; set; }
        public bool WillFlyThroughWindscreen { get; set; }
        public bool WillDoDrivebys { get; set; }
        public bool FreezePosition { get; set; }
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Here a ped stops existing only after Delete; in the game, the engine can also remove a
        /// ped, and Exists then turns false.
        /// </summary>
        public bool Exists() { return !deleted; }

        public void SetMetadata<T>(string key, bool persistent, T value)
        {
            metadata[key] = value;
        }

        public T GetMetadata<T>(string key)
        {
            object value;
            return metadata.TryGetValue(key, out value) ? (T)value : default(T);
        }

        /// <summary>
        /// These three change nothing here; in the game, they set the ped's pathfinding and
        /// relationships and hand the ped back to the engine for cleanup.
        /// </summary>
        public void SetPathfinding(bool useLadders, bool climbOver, bool dropFromHeight) { }
        public void ChangeRelationship(RelationshipGroup group, Relationship relationship) { }
        public void NoLongerNeeded() { }
        public Blip AttachBlip() { return new Blip("to " + this); }

        public void Delete()
        {
            if (!deleted)
                Console.WriteLine("[world] " + this + " deleted");
            deleted = true;
        }

        public override string ToString() { return "ped " + number; }
    }

    public class Player
    {
        internal Player(Ped character) { Character = character; }

        public Ped Character { get; private set; }
        public int Money { get; set; }
        public int WantedLevel { get; set; }
        public Model Model { get; set; } = new Model("PLAYER");
        public Skin Skin { get; } = new Skin();
        public Group Group { get; } = new Group();
    }

    public class Skin
    {
        public SkinTemplate Template { get; set; } = new SkinTemplate();
    }

    public class SkinTemplate { }

    public class Group
    {
        // Host side: the members follow the player
        public readonly List<Ped> Members = new List<Ped>();

        public void AddMember(Ped ped, bool neverLeavesGroup) { Members.Add(ped); }
        public void RemoveAllMembers() { Members.Clear(); }
    }

    public class WeaponCollection
    {
        readonly Dictionary<Weapon, PedWeapon> weapons = new Dictionary<Weapon, PedWeapon>();

        // Host side: the weapon in hand
        public Weapon Current { get; private set; }

        public PedWeapon FromType(Weapon type)
        {
            PedWeapon weapon;
            if (!weapons.TryGetValue(type, out weapon))
                weapons[type] = weapon = new PedWeapon();
            return weapon;
        }

        public PedWeapon AssaultRifle_M4 { get { return FromType(Weapon.Rifle_M4); } }
        public PedWeapon Glock { get { return FromType(Weapon.Handgun_Glock); } }
        public PedWeapon Grenades { get { return FromType(Weapon.Thrown_Grenade); } }

        public void Select(Weapon type)
        {
            if (FromType(type).Ammo > 0)
                Current = type;
        }

        public void RemoveAll()
        {
            weapons.Clear();
            Current = Weapon.Unarmed;
        }

        // Host side: the weapons carried, with their ammo
        public override string ToString()
        {
            List<string> carried = new List<string>();
            foreach (KeyValuePair<Weapon, PedWeapon> w in weapons)
            {
                if (w.Value.Ammo > 0)
                    carried.Add(w.Key + " " + w.Value.Ammo);
            }
            return string.Join(", ", carried);
        }
    }

    public class PedWeapon
    {
        public int Ammo { get; set; }
    }

    public class Tasks
    {
        /// <summary>
        /// None of these tasks does anything here; in the game, each one gives the ped an AI task.
        /// </summary>
        public void GuardCurrentPosition() { }
        public void HandsUp(int duration) { }
        public void ClearAllImmediately() { }
        public void TurnTo(Vector3 position) { }
        public void PlayAnimation(AnimationSet set, string name, float speed, AnimationFlags flags) { }
    }

    public enum Gender { Male }
    public enum RelationshipGroup { Player, Cop, Criminal }
    public enum Relationship { Companion, Hate }

    public enum Weapon
    {
        Unarmed, Melee_BaseballBat, Melee_PoolCue, Melee_Knife, Thrown_Grenade, Thrown_Molotov,
        Handgun_Glock, Handgun_DesertEagle, Shotgun_Basic, Shotgun_Baretta, SMG_Uzi, SMG_MP5,
        Rifle_AK47, Rifle_M4, SniperRifle_Basic, SniperRifle_M40A1
    }
}
