/*
 * Enumerates the states of an analysis task, from not initialized through working to finished,
 * finished with warnings, or finished with errors, plus start failure, missing license and
 * aborted.
 */
namespace BrareRio.Analysis
{
    public enum AnalysisTaskState
    {
        ANALYSIS_TASK_NOT_INITIALIZED = 0,
        ANALYSIS_TASK_STOP = 1,
        ANALYSIS_TASK_MILESTONE = 2,
        ANALYSIS_TASK_INACTIVE = 3,
        ANALYSIS_TASK_START_FAILED = 4,
        ANALYSIS_TASK_WORKING = 5,
        ANALYSIS_TASK_FINISHED = 6,
        ANALYSIS_TASK_FINISHED_WITH_WARNINGS = 7,
        ANALYSIS_TASK_FINISHED_WITH_ERRORS = 8,
        ANALYSIS_TASK_NO_LICENSE = 9,
        ANALYSIS_TASK_ABORTED = 10,
    }
}
