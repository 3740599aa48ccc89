namespace JackyunService.Entity.Core
{
    /// <summary>
    /// The kind of a collection task (CollectionTask.CollectionType).
    /// </summary>
    public enum CollectionType : byte
    {
        SalesChannel = 2
    }

    /// <summary>
    /// How a collection task was started (CollectionTask.ExecutionType).
    /// </summary>
    public enum ExecutionType : byte
    {
        Schedule
    }

    /// <summary>
    /// Where a collection task stands (CollectionTask.Progress); 0 is not started.
    /// </summary>
    public enum Progress : byte
    {
        Doing = 1,
        Done = 2
    }

    /// <summary>
    /// How a collection task ended (CollectionTask.Result).
    /// </summary>
    public enum TaskResult : byte
    {
        None = 0,
        Success = 1
    }
}
