/*
 * Process-wide holder of the chosen task. User.DoTask reads all four fields when it posts a task
 * start.
 */
namespace Atd1Agent.Models
{
    /// <summary>
    /// 画面で選ばれた作業 (チーム名、タスク名、補足情報)
    /// </summary>
    public static class Task
    {
        public static string taskTeamName = string.Empty;
        public static string taskName = string.Empty;
        public static string TaskDetail1 = string.Empty;
        public static string TaskDetail2 = string.Empty;
    }
}
