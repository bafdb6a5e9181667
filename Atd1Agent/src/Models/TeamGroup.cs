/*
 * Team entry from the server's team_groups response; SyncTeamGroups keeps existing instances by
 * _id.
 */
namespace Atd1Agent.Models
{
    /// <summary>
    /// チーム
    /// </summary>
    public class TeamGroup
    {
        public string _id { get; set; }
        public string name { get; set; }
    }
}
