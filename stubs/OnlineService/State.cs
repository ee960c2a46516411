// Stand-in for the online service: what it holds, read from and written back to JSON files in its state folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OnlineService
{
    public class User
    {
        public int UserNumber { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Member { get; set; }
        /// <summary>Gallery model ids in the order they were liked.</summary>
        public List<int> Liked { get; set; } = new List<int>();
        public List<Entry> Collection { get; set; } = new List<Entry>();
        public List<Entry> Wanted { get; set; } = new List<Entry>();
        public List<JToken> WantedLists { get; set; } = new List<JToken>();
        /// <summary>The user's Sketchfab API token, if any.</summary>
        public string SketchfabToken { get; set; }
    }

    public class Model
    {
        public int ModelId { get; set; }
        public string ModelName { get; set; }
        public int UserNumber { get; set; }
        public string Category { get; set; } = "Misc";
        public bool StaffPick { get; set; }
        public bool Published { get; set; } = true;
        public bool Downloadable { get; set; } = true;
        public DateTime CreationDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public DateTime? PublishDate { get; set; }
        public int ViewCount { get; set; }
        public int DownloadCount { get; set; }
        /// <summary>The .io file, relative to the state folder.</summary>
        public string File { get; set; }
        public string Description { get; set; }
        public int PartCount { get; set; }
        public int LotCount { get; set; }
        public int ColorCount { get; set; }
    }

    public class Entry
    {
        public string ItemNumber { get; set; }
        public string ItemType { get; set; } = "Part";
        public int ColorId { get; set; }
        public int Quantity { get; set; }
        public int ExtraQuantity { get; set; }
    }

    public class LEGOSet
    {
        public string SetNumber { get; set; }
        public string SetName { get; set; }
        public string CategoryName { get; set; }
        public int ReleaseYear { get; set; }
        public bool Popular { get; set; }
        public string PreviewImage { get; set; }
        public List<Entry> Inventory { get; set; } = new List<Entry>();
    }

    public class Item
    {
        public string ItemNumber { get; set; }
        public string ItemType { get; set; } = "Part";
        public string Name { get; set; }
        public string Key { get; set; }
        public double Weight { get; set; }
        public double DimensionX { get; set; }
        public double DimensionY { get; set; }
        public double DimensionZ { get; set; }
        public List<int> Colors { get; set; } = new List<int>();
        /// <summary>Relationship type (Alternate, Counterpart, …) to related item numbers.</summary>
        public Dictionary<string, List<string>> Related { get; set; } = new Dictionary<string, List<string>>();
    }

    public class Price
    {
        public string ItemNumber { get; set; }
        public int ColorId { get; set; }
        public JObject OrderedNew { get; set; }
        public JObject OrderedUsed { get; set; }
        public JObject InventoryNew { get; set; }
        public JObject InventoryUsed { get; set; }
    }

    public class Activity
    {
        public int EventId { get; set; }
        public string Name { get; set; }
        public List<int> ModelIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// users.json, models.json, sets.json, items.json, prices.json, activities.json, content.json (an object whose
    /// keys are the content lists served as they are) and the folder contest/ (its files are the contest list).
    /// Missing files are empty; users.json and models.json are written back when the service changes them.
    /// </summary>
    public class State
    {
        public string Folder { get; }
        public List<User> Users { get; }
        public List<Model> Models { get; }
        public List<LEGOSet> Sets { get; }
        public List<Item> Items { get; }
        public List<Price> Prices { get; }
        public List<Activity> Activities { get; }
        public JObject Content { get; }

        public State(string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            Users = Read<List<User>>("users.json");
            Models = Read<List<Model>>("models.json");
            Sets = Read<List<LEGOSet>>("sets.json");
            Items = Read<List<Item>>("items.json");
            Prices = Read<List<Price>>("prices.json");
            Activities = Read<List<Activity>>("activities.json");
            Content = Read<JObject>("content.json");
        }

        T Read<T>(string name) where T : new()
        {
            string path = Path.Combine(Folder, name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        public void Save()
        {
            File.WriteAllText(Path.Combine(Folder, "users.json"), JsonConvert.SerializeObject(Users, Formatting.Indented));
            File.WriteAllText(Path.Combine(Folder, "models.json"), JsonConvert.SerializeObject(Models, Formatting.Indented));
        }

        public int LikeCount(Model model) => Users.Count(u => u.Liked.Contains(model.ModelId));

        public Item FindItem(string number) => Items.FirstOrDefault(i => string.Equals(i.ItemNumber, number, StringComparison.OrdinalIgnoreCase));
    }
}
