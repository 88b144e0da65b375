/*
 * Formats values for UI display: relative ages for stored date values, traffic direction labels,
 * and id-friendly forms of URIs.
 */
using System;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Core.UI.Traffic;

namespace Velnelor.Desktop.Core.Extensions;

public static class UIStringExtensions
{
	public static string ToDateTimeStringUI(this long dateValue)
	{
		DateTime? dateTimeNullable = dateValue.ToDateTimeNullable();
		if (!dateTimeNullable.HasValue)
		{
			return string.Empty;
		}

		DateTime valueOrDefault = dateTimeNullable.GetValueOrDefault();
		DateTime utcNow = DateTime.UtcNow;
		TimeSpan result = utcNow.Subtract(valueOrDefault);
		double totalMinutes = result.TotalMinutes;
		// Buckets by age: under 5 minutes, under 60, under 120, under a day, else the long date; a
		// future date gives a negative span and so "just now".
		if (totalMinutes < 5.0)
		{
			return "just now";
		}

		if (totalMinutes < 60.0)
		{
			return "in last hour";
		}

		if (totalMinutes < 120.0)
		{
			return "1 hour ago";
		}

		if (totalMinutes < 1440.0)
		{
			// Whole hours only: an age of 5 hours 40 minutes shows "5 hours ago".
			return $"{(utcNow - valueOrDefault).Hours} hours ago";
		}

		return "on " + valueOrDefault.ToLongDateString();
	}

	public static string ToStringUI(this TrafficDirection direction)
	{
		return direction.ToString() + "ing";
	}

	public static string ToUIUriId(this string selfUri)
	{
		return selfUri.Replace(":", string.Empty).Replace("/", string.Empty).Replace(".", string.Empty);
	}
}
