/*
 * Holds one serializable leaderboard row: user identifiers, the score, the rank and a tier, where
 * -1 means no tier is set.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class GameSparksScoreEntry
{
	public string UserId;
	public string UserName;
	public string AnonymousName;
	public bool IsMe;
	public GameSparks.Core.GSData ExternalIds;
	public int Score;
	public int Rank;
	public int Tier = -1;

	public override string ToString()
	{
		return String.Format("UserId: {0}, UserName: {1}, AnonymousName: {2}, IsMe: {3}, Score: {4}, Rank: {5}, Tier: {6}", UserId, UserName, AnonymousName, IsMe, Score, Rank, Tier);
	}
}
