/*
 * Task entry deserialized from the server's task_masters response.
 */
namespace Atd1Agent.Models
{
    /// <summary>
    /// チームのタスク
    /// </summary>
    public class TaskMaster
    {
        public string _id { get; set; }
        public string name { get; set; }
        public string group_id { get; set; }
    }
}
