// The start: does Unity's part and no more. Builds the scene, runs frames, turns typed lines into
// pointer input and prints what the screen would show once the board is at rest.
using System;
using System.Globalization;
using Cross.Android.Ad;

public static class Program
{
	const string Usage = "commands: drag C R C2 R2 | tap C R | wait SECONDS | open | close";

	public static void Main(string[] args)
	{
		if(args.Length > 0)
		{
			StageData.stageNumber = int.Parse(args[0]);
		}
		Scene scene = new Scene();
		scene.Settle();
		// The ad network reports that the title advert has loaded.
		AdManager.IsLoaded = true;
		scene.Settle();
		Console.WriteLine("Each cell: type letter (blank: normal block), colour, plate life.");
		Console.WriteLine(Usage);
		Console.WriteLine(scene.Screen());

		string line;
		while((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch(words.Length == 0 ? string.Empty : words[0])
				{
					case "drag":
						scene.Drag(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]));
						break;
					case "tap":
						scene.Tap(int.Parse(words[1]), int.Parse(words[2]));
						break;
					case "wait":
						scene.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
						break;
					case "open":
						scene.messageWindow.Open();
						break;
					case "close":
						scene.messageWindow.Close();
						break;
					default:
						Console.WriteLine(Usage);
						continue;
				}
			}
			catch(Exception e) when(e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine(Usage);
				continue;
			}
			scene.Settle();
			Console.WriteLine(scene.Screen());
		}
	}
}
