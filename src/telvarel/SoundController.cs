/*
 * Plays named sound events loaded from tab-separated tables in Resources, using a fixed pool of
 * audio sources, two alternating music sources and compound ambient events. Most play and music
 * entry points call boot first; the first call creates the sources and loads both tables. play
 * takes an idle pool source or takes over the oldest one-shot, and records it in playing (and in
 * loops under its loop key). Update frees one-shots that have finished and ticks compound
 * countdowns. Music requests are only stored until activateMusicEventQueue runs, and the current
 * mix scales every event's volume by its group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public sealed class SoundController : SingletonMono<SoundController>
{
	/// <summary>
	/// One record for each busy pool source. loopKey is null for one-shots, and endTime is the
	/// Time.time at which a one-shot counts as finished.
	/// </summary>
	private sealed class PlayingSound
	{
		public AudioSourceController source;
		public SoundEvent soundEvent;
		public string loopKey;
		public float endTime;
	}

	/// <summary>
	/// Volume multipliers for each group, applied on top of each event's own volume.
	/// </summary>
	private sealed class AudioMix
	{
		public string name;
		public float music;
		public float ambience;
		public float effects;
		public float ui;

		public AudioMix(string name, float music, float ambience, float effects, float ui)
		{
			this.name = name;
			this.music = music;
			this.ambience = ambience;
			this.effects = effects;
			this.ui = ui;
		}

		/// <summary>
		/// Any group name other than music, ambience or ui uses the effects value. For example,
		/// "voice" gets effects.
		/// </summary>
		public float volumeForGroup(string groupName)
		{
			switch (groupName)
			{
				case "music":
					return music;
				case "ambience":
					return ambience;
				case "ui":
					return ui;
				default:
					return effects;
			}
		}
	}

	public string soundEventListPath = "Sounds/SoundEvents";

	public string compoundEventListPath = "Sounds/CompoundSoundEvents";

	/// <summary>
	/// Read only by boot, so changing it after boot has no effect on the pool.
	/// </summary>
	public int sourceCount = 24;

	/// <summary>
	/// Used when crossfadeToMusic is given a negative time.
	/// </summary>
	public float defaultCrossfadeTime = 1f;

	public float mixChangeTime = 0.25f;

	private readonly AudioMix standardMix = new AudioMix("standard", 1f, 1f, 1f, 1f);

	/// <summary>
	/// For example, an event with volume 0.8 in the music group plays at 0.8 × 0.4 = 0.32 under
	/// this mix.
	/// </summary>
	private readonly AudioMix chatPanelMix = new AudioMix("chat panel", 0.4f, 0.4f, 0.3f, 1f);

	private readonly AudioMix fastForwardMix = new AudioMix("fast forward", 1f, 1f, 0.5f, 1f);

	private AudioMix currentMix;

	private bool hasBooted;

	/// <summary>
	/// Keys are case-insensitive, so "Click" and "click" name the same event, and a later table row
	/// with the same key replaces an earlier one.
	/// </summary>
	private Dictionary<string, SoundEvent> soundEvents = new Dictionary<string, SoundEvent>(StringComparer.OrdinalIgnoreCase);

	private Dictionary<string, CompoundSoundEvent> compoundEvents = new Dictionary<string, CompoundSoundEvent>(StringComparer.OrdinalIgnoreCase);

	private List<CompoundSoundEvent> playingCompoundEvents = new List<CompoundSoundEvent>();

	private List<AudioSourceController> sources = new List<AudioSourceController>();

	/// <summary>
	/// A pool source is busy exactly while it is a key here. freeSource and Update depend on this.
	/// Music sources are never added.
	/// </summary>
	private Dictionary<AudioSourceController, PlayingSound> playing = new Dictionary<AudioSourceController, PlayingSound>();

	/// <summary>
	/// Holds at most one record for each loop key. These records are never reclaimed by Update or
	/// freeSource, so only stopLoopingEvent ends them.
	/// </summary>
	private Dictionary<string, PlayingSound> loops = new Dictionary<string, PlayingSound>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Each missing key is warned about once.
	/// </summary>
	private HashSet<string> reportedMissingKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	private AudioSourceController[] musicSources = new AudioSourceController[2];

	/// <summary>
	/// Index 0 or 1 of the music source that holds the current music. crossfadeToMusic flips it
	/// with 1 - index.
	/// </summary>
	private int currentMusicSource;

	private string currentMusicKey = string.Empty;

	/// <summary>
	/// Only the last request made before the queue is active is kept, and it is started when the
	/// queue activates.
	/// </summary>
	private string queuedMusicKey;

	private bool musicQueueIsActive;

	private string currentAmbientKey = string.Empty;

	/// <summary>
	/// Boots synchronously, then calls complete on the same frame.
	/// </summary>
	public void bootstrap(Action complete)
	{
		boot();
		if (complete != null)
		{
			complete();
		}
	}

	public static bool soundEventExists(string eventKey)
	{
		if (instance == null || string.IsNullOrEmpty(eventKey))
		{
			return false;
		}
		instance.boot();
		return instance.soundEvents.ContainsKey(eventKey);
	}

	public static AudioSourceController playSoundEvent(string eventKey, Transform location = null)
	{
		if (instance == null || string.IsNullOrEmpty(eventKey))
		{
			return null;
		}
		instance.boot();
		SoundEvent soundEvent = instance.eventWithKey(eventKey);
		if (soundEvent == null)
		{
			return null;
		}
		return instance.play(soundEvent, null, location);
	}

	public static AudioSourceController playSoundEvent(SoundEvent soundEvent, Transform location)
	{
		if (instance == null || soundEvent == null)
		{
			return null;
		}
		instance.boot();
		return instance.play(soundEvent, null, location);
	}

	public static AudioSourceController playLoopingEvent(string eventKey, string loopKey, Transform location = null)
	{
		if (instance == null || string.IsNullOrEmpty(eventKey))
		{
			return null;
		}
		instance.boot();
		// With no loop key, the event key serves as one, so each event can have only one default
		// loop.
		if (string.IsNullOrEmpty(loopKey))
		{
			loopKey = eventKey;
		}
		PlayingSound existing;
		// If a loop already runs under this key, its source is returned and nothing restarts, even
		// when a different event key is asked for.
		if (instance.loops.TryGetValue(loopKey, out existing))
		{
			return existing.source;
		}
		SoundEvent soundEvent = instance.eventWithKey(eventKey);
		if (soundEvent == null)
		{
			return null;
		}
		return instance.play(soundEvent, loopKey, location);
	}

	public static void stopLoopingEvent(string loopKey)
	{
		// This doesn't boot; before boot, loops is empty, so the call does nothing.
		if (instance == null || string.IsNullOrEmpty(loopKey))
		{
			return;
		}
		PlayingSound loop;
		if (instance.loops.TryGetValue(loopKey, out loop))
		{
			instance.stopPlaying(loop);
		}
	}

	public static bool isSoundEventLooping(string eventKey)
	{
		if (instance == null || string.IsNullOrEmpty(eventKey))
		{
			return false;
		}
		foreach (PlayingSound loop in instance.loops.Values)
		{
			// Matches on the event key rather than the loop key, and needs the source to still be
			// playing.
			if (string.Equals(loop.soundEvent.eventKey, eventKey, StringComparison.OrdinalIgnoreCase) && loop.source.isPlaying())
			{
				return true;
			}
		}
		return false;
	}

	public static void playCompoundEvent(string eventKey)
	{
		if (instance == null || string.IsNullOrEmpty(eventKey))
		{
			return;
		}
		instance.boot();
		CompoundSoundEvent compound;
		if (!instance.compoundEvents.TryGetValue(eventKey, out compound))
		{
			instance.reportMissing(eventKey);
			return;
		}
		// A compound that is already playing keeps its current countdown instead of restarting.
		if (instance.playingCompoundEvents.Contains(compound))
		{
			return;
		}
		compound.startBackgroundLoop();
		compound.resetCountdown();
		instance.playingCompoundEvents.Add(compound);
	}

	public static void stopCompoundEvent(string eventKey)
	{
		if (instance == null || string.IsNullOrEmpty(eventKey))
		{
			return;
		}
		CompoundSoundEvent compound;
		if (!instance.compoundEvents.TryGetValue(eventKey, out compound))
		{
			return;
		}
		compound.stopBackgroundLoop();
		instance.playingCompoundEvents.Remove(compound);
	}

	public int eventPlayingCount(string eventKey)
	{
		int count = 0;
		foreach (PlayingSound sound in playing.Values)
		{
			// Only pool sounds are counted, so music on the two music sources never adds to the
			// count.
			if (string.Equals(sound.soundEvent.eventKey, eventKey, StringComparison.OrdinalIgnoreCase) && sound.source.isPlaying())
			{
				count++;
			}
		}
		return count;
	}

	public void fadeOutAllPlayingEvents(string eventKey, float time)
	{
		// Matches are collected first, because stopPlaying removes entries from playing and the
		// dictionary can't change during enumeration.
		List<PlayingSound> toFade = new List<PlayingSound>();
		foreach (PlayingSound sound in playing.Values)
		{
			if (string.Equals(sound.soundEvent.eventKey, eventKey, StringComparison.OrdinalIgnoreCase))
			{
				toFade.Add(sound);
			}
		}
		for (int i = 0; i < toFade.Count; i++)
		{
			PlayingSound sound = toFade[i];
			sound.source.fadeTo(0f, time, () =>
			{
				PlayingSound current;
				// The source may have been reused for another sound while it faded. This check
				// stops it only if it still carries this record, so a newer sound isn't cut off.
				if (playing.TryGetValue(sound.source, out current) && current == sound)
				{
					stopPlaying(sound);
				}
			});
		}
	}

	public string getCurrentMusicEventKey()
	{
		// Before activation, this reports the queued key (or empty); after activation, the key
		// that is actually playing.
		return musicQueueIsActive ? currentMusicKey : (queuedMusicKey ?? string.Empty);
	}

	public void activateMusicEventQueue()
	{
		boot();
		if (musicQueueIsActive)
		{
			return;
		}
		// The flag is set before the crossfade, because crossfadeToMusic only queues while the
		// flag is false. A time of 0 starts the queued music at full volume with no fade-in.
		musicQueueIsActive = true;
		MDebug.Log("[SoundController] music queue active");
		if (!string.IsNullOrEmpty(queuedMusicKey))
		{
			crossfadeToMusic(queuedMusicKey, 0f);
		}
		queuedMusicKey = null;
	}

	public void crossfadeToMusic(string musicKey, float time = -1f)
	{
		boot();
		if (musicKey == null)
		{
			// An empty key means silence: the current music fades out and nothing starts.
			musicKey = string.Empty;
		}
		if (time < 0f)
		{
			time = defaultCrossfadeTime;
		}
		if (!musicQueueIsActive)
		{
			queuedMusicKey = musicKey;
			return;
		}
		// Asking for the current music again, in any letter case, doesn't restart it.
		if (string.Equals(musicKey, currentMusicKey, StringComparison.OrdinalIgnoreCase))
		{
			return;
		}
		SoundEvent musicEvent = null;
		if (musicKey.Length > 0)
		{
			musicEvent = eventWithKey(musicKey);
			if (musicEvent == null)
			{
				// An unknown key returns before anything changes, so the current music keeps
				// playing.
				return;
			}
		}
		MDebug.Log("[SoundController] music: '" + currentMusicKey + "' -> '" + musicKey + "'");
		AudioSourceController oldSource = musicSources[currentMusicSource];
		if (oldSource.isPlaying())
		{
			fadeOutAndStop(oldSource, time);
		}
		// The key is recorded even for silence, so a later request for the old music starts it
		// again.
		currentMusicKey = musicKey;
		if (musicEvent == null)
		{
			return;
		}
		// The new music uses the other source while the old one fades on its own. For example,
		// with index 0, A fades out while B rises from 0 to its full volume over time seconds.
		currentMusicSource = 1 - currentMusicSource;
		AudioSourceController newSource = musicSources[currentMusicSource];
		// The full volume is read before the volume is zeroed, giving the target of the fade-in.
		float fullVolume = startClip(newSource, musicEvent, true, null);
		if (time > 0f)
		{
			newSource.mySource.volume = 0f;
			newSource.fadeTo(fullVolume, time);
		}
	}

	public void changeToAmbientEvent(string ambientKey)
	{
		if (ambientKey == null)
		{
			ambientKey = string.Empty;
		}
		if (string.Equals(ambientKey, currentAmbientKey, StringComparison.OrdinalIgnoreCase))
		{
			return;
		}
		// Every playing compound event stops, not only the previous ambient one. An empty key
		// leaves no ambience.
		stopAmbient();
		if (ambientKey.Length == 0)
		{
			return;
		}
		currentAmbientKey = ambientKey;
		playCompoundEvent(ambientKey);
	}

	public void stopAmbient()
	{
		currentAmbientKey = string.Empty;
		// Stops every background loop, then empties the list, so no compound event keeps counting
		// down.
		for (int i = playingCompoundEvents.Count - 1; i >= 0; i--)
		{
			playingCompoundEvents[i].stopBackgroundLoop();
		}
		playingCompoundEvents.Clear();
	}

	public void setAudioMixToStandard()
	{
		changeMix(standardMix);
	}

	public void setAudioMixToChatPanelMode()
	{
		changeMix(chatPanelMix);
	}

	public void setAudioMixToFastForwardMode()
	{
		changeMix(fastForwardMix);
	}

	private void Update()
	{
		if (!hasBooted)
		{
			// Nothing is tracked before boot, and the pool doesn't exist yet.
			return;
		}
		float now = Time.time;
		List<PlayingSound> finished = null;
		foreach (PlayingSound sound in playing.Values)
		{
			// Looping sounds are skipped. A one-shot ends when its computed end time passes or its
			// source has stopped, whichever comes first.
			if (sound.loopKey == null && (now >= sound.endTime || !sound.source.isPlaying()))
			{
				if (finished == null)
				{
					finished = new List<PlayingSound>();
				}
				finished.Add(sound);
			}
		}
		if (finished != null)
		{
			// Stopping happens after the loop because stopPlaying removes entries from playing.
			for (int i = 0; i < finished.Count; i++)
			{
				stopPlaying(finished[i]);
			}
		}
		for (int i = playingCompoundEvents.Count - 1; i >= 0; i--)
		{
			// Each playing compound event counts down by this frame's delta time.
			playingCompoundEvents[i].countdownToEvent(Time.deltaTime);
		}
	}

	private void boot()
	{
		if (hasBooted)
		{
			return;
		}
		// The flag is set first, so a call that reaches boot again while booting returns instead
		// of rebuilding.
		hasBooted = true;
		currentMix = standardMix;
		for (int i = 0; i < sourceCount; i++)
		{
			sources.Add(makeSource("SoundSource " + i));
		}
		// The music sources are outside the pool, so freeSource never hands them out and one-shots
		// can't cut off music.
		musicSources[0] = makeSource("MusicSource A");
		musicSources[1] = makeSource("MusicSource B");
		loadSoundEvents();
		// Compound events load after sound events because their rows look up sound events by key.
		loadCompoundEvents();
		MDebug.Log("[SoundController] booted with " + soundEvents.Count + " sound events and " + compoundEvents.Count + " compound events");
	}

	private AudioSourceController makeSource(string sourceName)
	{
		GameObject sourceObject = new GameObject(sourceName);
		// Each source is a child of this controller, and SetParent with false keeps the child's
		// local transform.
		sourceObject.transform.SetParent(transform, false);
		AudioSource audioSource = sourceObject.AddComponent<AudioSource>();
		AudioSourceController controller = sourceObject.AddComponent<AudioSourceController>();
		controller.mySource = audioSource;
		controller.SoundIsOn = true;
		controller.VolumeAtFull = 1f;
		return controller;
	}

	private SoundEvent eventWithKey(string eventKey)
	{
		SoundEvent soundEvent;
		if (soundEvents.TryGetValue(eventKey, out soundEvent))
		{
			return soundEvent;
		}
		reportMissing(eventKey);
		return null;
	}

	private void reportMissing(string eventKey)
	{
		if (reportedMissingKeys.Add(eventKey))
		{
			MDebug.LogWarning("[SoundController] No sound event with key: '" + eventKey + "'");
		}
	}

	private AudioSourceController play(SoundEvent soundEvent, string loopKey, Transform location)
	{
		// An event with no clips returns null and takes no source.
		if (soundEvent.clipList == null || soundEvent.clipList.Count == 0)
		{
			return null;
		}
		AudioSourceController source = freeSource();
		if (source == null)
		{
			return null;
		}
		int clipIndex = startClipAndGetIndex(source, soundEvent, loopKey != null, location);
		PlayingSound sound = new PlayingSound();
		sound.source = source;
		sound.soundEvent = soundEvent;
		sound.loopKey = loopKey;
		// Clip length is divided by the absolute pitch, with a floor of 0.01. For example, a
		// 2-second clip at pitch 0.5 gives an endTime 4 seconds from now.
		sound.endTime = Time.time + soundEvent.clipLength(clipIndex) / Mathf.Max(0.01f, Mathf.Abs(source.mySource.pitch));
		// Assigning by source replaces any record left for a source that freeSource took over.
		playing[source] = sound;
		if (loopKey != null)
		{
			loops[loopKey] = sound;
		}
		return source;
	}

	private float startClip(AudioSourceController source, SoundEvent soundEvent, bool loops, Transform location)
	{
		startClipAndGetIndex(source, soundEvent, loops, location);
		// Returns the volume that startClipAndGetIndex stored, so a caller can fade up to it.
		return source.VolumeAtFull;
	}

	private int startClipAndGetIndex(AudioSourceController source, SoundEvent soundEvent, bool loops, Transform location)
	{
		int clipIndex = soundEvent.nextClipIndex();
		// For example, an event volume of 0.6 in the effects group under the fast-forward mix
		// gives 0.6 × 0.5 = 0.3.
		float fullVolume = soundEvent.volume * currentMix.volumeForGroup(soundEvent.groupName);
		// Stops any coroutine left from the source's earlier use so it can't act on the new clip.
		source.StopAllCoroutines();
		source.VolumeAtFull = fullVolume;
		source.playClip(soundEvent.clipList[clipIndex], fullVolume, soundEvent.randomPitch(), soundEvent.pan, loops, soundEvent.startAtRandomTime, null, soundEvent.eventKey, false, location);
		return clipIndex;
	}

	private AudioSourceController freeSource()
	{
		// The first idle pool source in creation order is used.
		for (int i = 0; i < sources.Count; i++)
		{
			if (!playing.ContainsKey(sources[i]))
			{
				return sources[i];
			}
		}
		PlayingSound oldest = null;
		foreach (PlayingSound sound in playing.Values)
		{
			// With every source busy, the one-shot with the earliest StartTime is taken over.
			// Loops are never taken over.
			if (sound.loopKey == null && (oldest == null || sound.source.StartTime < oldest.source.StartTime))
			{
				oldest = sound;
			}
		}
		if (oldest == null)
		{
			// If every pool source holds a loop, nothing new can play until a loop stops.
			MDebug.LogWarning("[SoundController] Every sound source is looping, nothing left to play on");
			return null;
		}
		stopPlaying(oldest);
		return oldest.source;
	}

	private void stopPlaying(PlayingSound sound)
	{
		sound.source.StopAllCoroutines();
		sound.source.stopSource();
		sound.source.setCurrentKey(null);
		playing.Remove(sound.source);
		if (sound.loopKey != null)
		{
			PlayingSound loop;
			// The loop entry is removed only if it still points to this record, so a newer loop
			// under the same key survives.
			if (loops.TryGetValue(sound.loopKey, out loop) && loop == sound)
			{
				loops.Remove(sound.loopKey);
			}
		}
	}

	/// <summary>
	/// Used for music sources, which are not in playing, so it only stops the source without any
	/// bookkeeping.
	/// </summary>
	private void fadeOutAndStop(AudioSourceController source, float time)
	{
		if (time <= 0f)
		{
			source.StopAllCoroutines();
			source.stopSource();
			source.setCurrentKey(null);
			return;
		}
		source.fadeTo(0f, time, () =>
		{
			source.stopSource();
			source.setCurrentKey(null);
		});
	}

	private void changeMix(AudioMix mix)
	{
		boot();
		// The mixes are compared by reference, so asking for the current mix again does nothing.
		if (currentMix == mix)
		{
			return;
		}
		MDebug.Log("[SoundController] audio mix: " + mix.name);
		currentMix = mix;
		foreach (PlayingSound sound in playing.Values)
		{
			// Each tracked sound gets a new full volume, then fades to it over mixChangeTime.
			sound.source.VolumeAtFull = sound.soundEvent.volume * mix.volumeForGroup(sound.soundEvent.groupName);
			sound.source.fadeToFullVolume(mixChangeTime);
		}
		SoundEvent musicEvent;
		// The current music source isn't in playing, so it is updated here with the same
		// calculation.
		if (!string.IsNullOrEmpty(currentMusicKey) && soundEvents.TryGetValue(currentMusicKey, out musicEvent))
		{
			AudioSourceController musicSource = musicSources[currentMusicSource];
			if (musicSource.isPlaying())
			{
				musicSource.VolumeAtFull = musicEvent.volume * mix.volumeForGroup(musicEvent.groupName);
				musicSource.fadeToFullVolume(mixChangeTime);
			}
		}
	}

	private void loadSoundEvents()
	{
		// Column layout: 0 key, 1 group (default effects, lowercased), 2 volume (default 1), 3 min
		// pitch (default 1), 4 max pitch (default min pitch), 5 pan, 6 "yes" for a random start, 7
		// clips.
		List<string[]> rows = loadTable(soundEventListPath);
		for (int i = 0; i < rows.Count; i++)
		{
			string[] cells = rows[i];
			SoundEvent soundEvent = new SoundEvent();
			soundEvent.eventKey = cells[0];
			soundEvent.groupName = cell(cells, 1, "effects").ToLowerInvariant();
			soundEvent.volume = floatCell(cells, 2, 1f);
			soundEvent.minPitch = floatCell(cells, 3, 1f);
			soundEvent.maxPitch = floatCell(cells, 4, soundEvent.minPitch);
			soundEvent.pan = floatCell(cells, 5, 0f);
			soundEvent.startAtRandomTime = cell(cells, 6, "no").Equals("yes", StringComparison.OrdinalIgnoreCase);
			// Clips are separated by '|'. Each entry is either a name or name:length. For example,
			// "hit_a:0.75|hit_b" gives two clips with lengths 0.75 and 0.
			string[] clips = cell(cells, 7, string.Empty).Split('|');
			for (int c = 0; c < clips.Length; c++)
			{
				string clipEntry = clips[c].Trim();
				if (clipEntry.Length == 0)
				{
					continue;
				}
				string clipName = clipEntry;
				float length = 0f;
				// LastIndexOf splits on the final colon only. colon > 0 means a leading colon
				// stays part of the name. An unparsable length leaves 0.
				int colon = clipEntry.LastIndexOf(':');
				if (colon > 0)
				{
					clipName = clipEntry.Substring(0, colon);
					float.TryParse(clipEntry.Substring(colon + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out length);
				}
				AudioClip clip = new AudioClip();
				clip.name = clipName;
				soundEvent.clipList.Add(clip);
				// clipLengths stays parallel to clipList by index, which SoundEvent.clipLength
				// relies on.
				soundEvent.clipLengths.Add(length);
			}
			soundEvents[soundEvent.eventKey] = soundEvent;
		}
	}

	private void loadCompoundEvents()
	{
		List<string[]> rows = loadTable(compoundEventListPath);
		for (int i = 0; i < rows.Count; i++)
		{
			string[] cells = rows[i];
			CompoundSoundEvent compound = new CompoundSoundEvent();
			compound.eventKey = cells[0];
			SoundEvent loopEvent;
			// Column 1 is the background loop's event key and column 2 the random event's key. An
			// unknown or empty key leaves that field unset.
			if (soundEvents.TryGetValue(cell(cells, 1, string.Empty), out loopEvent))
			{
				compound.backgroundLoop = loopEvent;
			}
			SoundEvent randomEvent;
			if (soundEvents.TryGetValue(cell(cells, 2, string.Empty), out randomEvent))
			{
				compound.randomEvents = randomEvent;
			}
			// Columns 3 and 4 are delays that fall back to the compound's own starting values.
			compound.minimumTimeDelay = floatCell(cells, 3, compound.minimumTimeDelay);
			compound.maximumTimeDelay = floatCell(cells, 4, compound.maximumTimeDelay);
			compoundEvents[compound.eventKey] = compound;
		}
	}

	private List<string[]> loadTable(string path)
	{
		List<string[]> rows = new List<string[]>();
		TextAsset table = Resources.Load<TextAsset>(path);
		if (table == null)
		{
			// A missing table is logged and gives no rows, so boot goes on with no events from it.
			MDebug.LogError("[SoundController] No sound list at Resources/" + path);
			return rows;
		}
		// Carriage returns are removed so files with CRLF line endings split the same way. Loading
		// starts at index 1, which treats the first line as a header.
		string[] lines = table.text.Replace("\r", string.Empty).Split('\n');
		for (int i = 1; i < lines.Length; i++)
		{
			// Blank lines and lines starting with '#' are skipped.
			if (lines[i].Trim().Length == 0 || lines[i].StartsWith("#"))
			{
				continue;
			}
			string[] cells = lines[i].Split('\t');
			for (int c = 0; c < cells.Length; c++)
			{
				cells[c] = cells[c].Trim();
			}
			// Rows with an empty first cell are dropped, so every loaded row has a key in
			// cells[0].
			if (cells[0].Length > 0)
			{
				rows.Add(cells);
			}
		}
		return rows;
	}

	private static string cell(string[] cells, int index, string defaultValue)
	{
		// A missing column or an empty cell both give the default.
		if (index >= cells.Length || cells[index].Length == 0)
		{
			return defaultValue;
		}
		return cells[index];
	}

	private static float floatCell(string[] cells, int index, float defaultValue)
	{
		float value;
		// Invariant culture makes "0.5" parse the same on every device locale. Unparsable text
		// gives the default.
		if (float.TryParse(cell(cells, index, string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		return defaultValue;
	}
}
