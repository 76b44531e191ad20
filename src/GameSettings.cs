/// <summary>
/// Static side choice: Menu sets it, and GameManager and DemonBot read it.
/// </summary>
public class GameSettings
{
    public static bool isDemon;
}
