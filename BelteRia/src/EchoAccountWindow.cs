namespace BelteRia;

/// <summary>
/// The account window for Echo of Soul: GameAccountWindow with its Echo rules and endpoint.
/// </summary>
public class EchoAccountWindow : GameAccountWindow
{
    public EchoAccountWindow() : base(Game.Echo)
    {
    }
}
