// Stand-in for ScriptHookDotNet's World (namespace GTA): no map and no AI, a plain world in memory
// that prints a line for each ped, vehicle and blip it creates or deletes.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GTA
{
    public static class World
    {
        // Host side: ped number N is Peds[N]; the player's character is ped 0
        public static readonly List<Ped> Peds = new List<Ped>();
        internal static readonly List<Vehicle> vehicles = new List<Vehicle>();

        public static Player Player { get; private set; }
        /// <summary>
        /// Here this is only a stored value that never advances, unlike the game's clock, which
        /// moves on by itself.
        /// </summary>
        public static TimeSpan CurrentDayTime { get; set; }

        // Host side: a new game
        public static void Reset()
        {
            Peds.Clear();
            vehicles.Clear();
            CurrentDayTime = new TimeSpan(12, 0, 0);
            Player = new Player(CreatePed(new Model("PLAYER"), new Vector3()));
            Player.Character.Weapons.FromType(Weapon.Handgun_Glock).Ammo = 60;
        }

        public static Ped CreatePed(Model model, Vector3 position)
        {
            Ped ped = new Ped(Peds.Count, position);
            Peds.Add(ped);
            Console.WriteLine("[world] " + ped + " (" + model + ") created at " + position);
            return ped;
        }

        public static Ped CreatePed(Vector3 position, Gender gender)
        {
            return CreatePed(new Model("random " + gender), position);
        }

        public static Ped CreatePed(Vector3 position)
        {
            return CreatePed(new Model("random"), position);
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position)
        {
            Vehicle vehicle = new Vehicle(model, position);
            vehicles.Add(vehicle);
            Console.WriteLine("[world] vehicle " + model + " created at " + position);
            return vehicle;
        }

        public static Vehicle GetClosestVehicle(Vector3 position, float radius)
        {
            Vehicle closest = null;
            foreach (Vehicle v in vehicles)
            {
                float distance = (v.Position - position).Length();
                if (distance <= radius)
                {
                    closest = v;
                    radius = distance;
                }
            }
            return closest;
        }

        public static Vector3 GetGroundPosition(Vector3 position)
        {
            // Gives back the position unchanged; the real call finds the ground height below it.
            return position;
        }

        public static Vector3 GetNextPositionOnStreet(Vector3 position)
        {
            // Also unchanged here; the real call moves the point onto the nearest street.
            return position;
        }
    }

    public struct Vector3
    {
        static readonly Random random = new Random();

        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public Vector3 Around(float distance)
        {
            double angle = random.NextDouble() * 2 * Math.PI;
            return new Vector3(X + distance * (float)Math.Cos(angle), Y + distance * (float)Math.Sin(angle), Z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z);
        }
    }

    public class Model
    {
        readonly string name;

        public Model(int hash) { Hash = hash; }
        public Model(string name) { this.name = name; }

        public int Hash { get; private set; }

        public override string ToString() { return name ?? Hash.ToString(); }
    }

    public class Vehicle
    {
        internal Vehicle(Model model, Vector3 position)
        {
            Model = model;
            Position = position;
        }

        public Model Model { get; private set; }
        public Vector3 Position { get; set; }

        /// <summary>
        /// Stays true once a vehicle is created, since this stub never removes vehicles; in the
        /// game, the engine can remove them.
        /// </summary>
        public bool Exists() { return World.vehicles.Contains(this); }
        public void MakeProofTo(bool bullets, bool fire, bool explosions, bool collisions, bool meleeAttacks) { }
        public Blip AttachBlip() { return new Blip("to vehicle " + Model); }
        public void Wash() { }
        public void NoLongerNeeded() { }
    }

    public class Blip
    {
        static int count;
        readonly int number = count++;
        bool deleted;

        internal Blip(string where)
        {
            Console.WriteLine("[blip] " + number + " added " + where);
        }

        public static Blip AddBlip(Vector3 position) { return new Blip("at " + position); }

        public BlipIcon Icon { get; set; }
        public string Name { get; set; }
        public bool Friendly { get; set; }
        public BlipColor Color { get; set; }
        public BlipDisplay Display { get; set; }
        public bool RouteActive { get; set; }

        public void Delete()
        {
            if (!deleted)
                Console.WriteLine("[blip] " + number + " deleted");
            deleted = true;
        }
    }

    public class Camera
    {
        public Vector3 Position { get; set; }
        /// <summary>
        /// Camera calls do nothing here, so the view never changes the way it does in the game.
        /// </summary>
        public void Activate() { }
        public void Deactivate() { }
        public void Delete() { }
        public void LookAt(Ped ped) { }
    }

    public class TaskSequence
    {
        public Tasks AddTask { get; } = new Tasks();
        /// <summary>
        /// Perform runs no tasks here; in the game, the ped carries out the sequence.
        /// </summary>
        public void Perform(Ped ped) { }
    }

    public class AnimationSet
    {
        public AnimationSet(string name) { }
    }

    public class Room { }

    public enum BlipIcon { Building_Garage, Building_School, Police }
    public enum BlipColor { White, Red, Blue, Cyan, Green }
    public enum BlipDisplay { MarkerAndMap }
    public enum AnimationFlags { StayInEndFrame }
}
