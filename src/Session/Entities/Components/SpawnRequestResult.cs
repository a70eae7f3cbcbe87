namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Reports a spawn request's outcome, with Success at 0.
    /// </summary>
    public enum SpawnRequestResult
    {
        Success,
        NotEnoughCapacity,
        FailedProbabilityTest,
        CurrentlySpawning
    }
}
