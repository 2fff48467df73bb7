/*
 * Defines four mission states as an enum with implicit values.
 */
namespace NooseMod
{
    enum MissionState
    {
        /// <summary>
        /// Off is 0, so an unassigned MissionState defaults to Off.
        /// </summary>
        Off, OnDuty, GoingToMissionLocation, DuringMission
    }
}
