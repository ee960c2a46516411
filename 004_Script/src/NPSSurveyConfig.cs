/*
 * Decides whether to invite the user to a survey by banner or by dialog. The constructor first
 * fills the properties from a stored comma-separated string. When the network repository returns
 * non-empty text, it then replaces them from that line-based text, keeping the last survey time.
 * Each Is-property rolls a new random number on every read, so repeated reads can differ.
 */
using System;
using UnityEngine;
using Script.Patcher;

public class NPSSurveyConfig
{
  public NPSSurveyConfig(string contents) : this(contents, Script.Patcher.NetworkRepository.Instance) { }

  public NPSSurveyConfig(string contents, Script.Patcher.INetworkRepository networkRepository)
  {
    ParseConfig(contents);

		var remoteConfigContents = networkRepository.GetStringFromServer("/NPS_Config.txt");
		if (!string.IsNullOrEmpty(remoteConfigContents))
			ParseConfigRemote(remoteConfigContents);
	}
	
	public int		HoldingBackTimeIndays		{ get; set; }
	public int		InvitationRate_Banner		{ get; set; }
	public int		InvitationRate_Dialog		{ get; set; }
	public int		UsageTime_Dialog			{ get; set; }
	public string	URL_LogIn					{ get; set; }
	public string	URL_LogOut					{ get; set; }
	public DateTime	LastSurveyingDateTime		{ get; set; }

	public bool IsShowInvitationBanner
	{
		get
		{
			// A negative hold-back turns the banner off; otherwise it stays hidden until that many
			// whole days have passed since the last survey, e.g. hold-back 30 and a survey 12 days
			// ago gives false.
			if( 0 > HoldingBackTimeIndays || (DateTime.Now - LastSurveyingDateTime).Days < HoldingBackTimeIndays )
				return false;
 
			if( 0 > InvitationRate_Banner )
				return false;

			// Range(0, 100) yields 0 to 99, so a rate of 30 passes for 31 of the 100 values and a
			// rate of 100 or more always passes.
			return UnityEngine.Random.Range(0, 100) <= InvitationRate_Banner;
		}
	}
	public bool IsShowInvitationDialog
	{
		get
		{
			if (0 > HoldingBackTimeIndays || (DateTime.Now - LastSurveyingDateTime).Days < HoldingBackTimeIndays)
				return false;
			
			if( 0 > InvitationRate_Dialog )
				return false;

			// Usage time is in minutes and only counts when positive: with 10, a session that has
			// run 5 minutes gets no dialog.
			if( 0 < UsageTime_Dialog && Time.realtimeSinceStartup / 60 < UsageTime_Dialog )
				return false;

			return UnityEngine.Random.Range(0, 100) <= InvitationRate_Dialog;
		}
	}

	public void UpdateSurveyingDateTime()
	{
		LastSurveyingDateTime = DateTime.Now;
	}

	void ParseConfig(string contetns)
	{
		var eachColumns = contetns.Split(',');

		// Seven columns are needed; a shorter string, including an empty one, sets every number to
		// -1, which both Is-properties treat as off.
		if (eachColumns.Length > 6)
		{
			// A column that fails to parse stops the rest: earlier properties keep their parsed
			// values, later ones stay at their type defaults.
			try
			{
				HoldingBackTimeIndays = int.Parse(eachColumns[0]);
				InvitationRate_Banner = int.Parse(eachColumns[1]);
				InvitationRate_Dialog = int.Parse(eachColumns[2]);
				UsageTime_Dialog = int.Parse(eachColumns[3]);
				URL_LogIn = eachColumns[4];
				URL_LogOut = eachColumns[5];
				LastSurveyingDateTime = new DateTime(long.Parse(eachColumns[6]));
			}
			catch
			{ }
		}
		else
		{
			HoldingBackTimeIndays = -1;
			InvitationRate_Banner = -1;
			InvitationRate_Dialog = -1;
			UsageTime_Dialog = -1;
			URL_LogIn = "";
			URL_LogOut = "";
			LastSurveyingDateTime = DateTime.MinValue;
		}

	}

	void ParseConfigRemote(string contents)
	{
		// Everything except the last survey time is reset first, so any key missing from the
		// remote text turns that part off.
		HoldingBackTimeIndays = -1;
		InvitationRate_Banner = -1;
		InvitationRate_Dialog = -1;
		UsageTime_Dialog = -1;
		URL_LogIn = "";
		URL_LogOut = "";

		try
		{
			var each_line = contents.Split('\n');
			foreach (var line in each_line)
			{
				// The line is lowercased only for matching; the URLs keep their original case.
				var t = line.Trim();
				var l = t.ToLower();

				// Numbers are parsed from the lowercased line after the key's length; a parse
				// error leaves the loop, so later lines are not read.
				if (l.StartsWith("HoldingBackTime(days):".ToLower()))
					HoldingBackTimeIndays = int.Parse(l.Substring("HoldingBackTime(days):".Length));
				else if (l.StartsWith("InvitationRate_Banner(%):".ToLower()))
					InvitationRate_Banner = int.Parse(l.Substring("InvitationRate_Banner(%):".Length));
				else if (l.StartsWith("InvitationRate_OnExit(%):".ToLower()))
					InvitationRate_Dialog = int.Parse(l.Substring("InvitationRate_OnExit(%):".Length));
				else if (l.StartsWith("UsageTime_OnExit(min.):".ToLower()))
					UsageTime_Dialog = int.Parse(l.Substring("UsageTime_OnExit(min.):".Length));
				else if (l.StartsWith("url_loggedin:".ToLower()))
					URL_LogIn = t.Substring("url_loggedin:".Length).Trim();
				else if (l.StartsWith("url_loggedoff:".ToLower()))
					URL_LogOut = t.Substring("url_loggedoff:".Length).Trim();
			}
		}
		catch
		{ }
	}



	public override string ToString()
	{
		// ParseConfig turns the tick count in the last column back into a DateTime, so this output
		// round-trips.
		return string.Format(
		"{0},{1},{2},{3},{4},{5},{6}",
		HoldingBackTimeIndays,
		InvitationRate_Banner,
		InvitationRate_Dialog,
		UsageTime_Dialog,
		URL_LogIn,
		URL_LogOut,
		LastSurveyingDateTime.Ticks);
	}

}
