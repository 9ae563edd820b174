/// <summary>
/// State that DataManager.ResetObjects puts back to the start of a game.
/// </summary>
public interface IReseteable
{
	void Reset();
}
