// Stand-in for the JsonData.KeysList member the game's code reads, which the served LitJson lacks.
using System.Collections.Generic;
using System.Linq;
using LitJson;

public static class LitJsonExtensions
{
    extension(JsonData d)
    {
        public List<string> KeysList => d.IsObject ? d.Keys.ToList() : new List<string>();
    }
}
