/*
 * Holds one completion entry's text, shown and inserted by the console's suggestion list.
 */
namespace ZendeVik.NightConsole.AI
{
    public readonly struct Suggestion
    {
        public string Text { get; }

        public Suggestion(string text)
        {
            Text = text;
        }
    }
}
