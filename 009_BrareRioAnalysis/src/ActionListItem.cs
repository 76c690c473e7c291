namespace BrareRio.Analysis
{
    /// <summary>A row of the actions list: the action's id (its short name) and its title.</summary>
    public sealed class ActionListItem : NumberNameListItem
    {
        public string Id { get; set; }
    }
}
