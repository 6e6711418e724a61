// The start: loads Requisite as the mod loader would, builds the game's part, and prints the hover
// text of each object as the game would show it. The argument Russian selects that language.
using System;

var world = new World();
if (args.Length > 0) Localization.instance.SetLanguage(args[0]);
foreach (var go in world.Hovered)
{
    Console.WriteLine("--- " + go.name);
    Console.WriteLine(world.Hover(go));
}
