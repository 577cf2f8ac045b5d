/// <summary>
/// Flavour lines; GameSpace shows one at random on the first page of a Simulacrum mission.
/// </summary>
public static class Quotes
{
    public static string[] quotes = {
        "\"Every fleet begins as a single hull and a stubborn idea.\"",
        "\"The dark between stars is not empty. It is waiting.\"",
        "\"We built the ships to cross the void. The void built us in return.\"",
        "\"Count your particles twice; the enemy only needs to count once.\"",
        "\"A signal that outlives its senders is still a kind of voice.\"",
        "\"Nothing drifts forever. Sooner or later, everything is caught.\""
    };
}
