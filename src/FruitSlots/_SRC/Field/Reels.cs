/*
 * Drives the ring of sectors on the field from model events. OnReelsStart launches a light that
 * laps the sectors until OnReelsStop supplies the winning sector ids. A stop animation then lands
 * on the first winner, sends stars to any further winners and raises OnFieldAnimationComplete on
 * the state machine. Separately, it runs a looping idle light show while FieldIdleActive is set.
 * It also mirrors each player's bets onto the sectors that show the matching fruit type.
 */
using System;
using System.Collections;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Utils;
using FruitSlots._SRC.Data;
using UnityEngine;
using static org.ElvoMex.Core.Settings;

namespace FruitSlots._SRC.Field
{
	public class Reels : Binder
	{
		/// <summary>
		/// Number of sectors lit one by one just before the stopping sector in StopAnim.
		/// </summary>
		[SerializeField]
		private int _stopThreshold;
		[SerializeField]
		private ReelSector[] _sectors;
		[SerializeField]
		private ReelsLuckyStarPool _stars;
		/// <summary>
		/// Duration of one full lap; each sector is lit for this value divided by the sector count.
		/// </summary>
		[SerializeField]
		private float _timeCyclePlay = 0.5f;
		[SerializeField]
		private float _idleCycleTime = 2.5f;

		/// <summary>
		/// Null while the light keeps lapping; set by OnReelsStop and checked at the end of each
		/// lap.
		/// </summary>
		private uint[] _winSectors;
		private bool _isSpinning;
		private int _currentIdleAnimId;
		private bool _idleActive;

		public Reels()
		{
			AddStart(StartThis);
		}

		private void StartThis()
		{
			Initialize();
			AutoBind("OnReelsStart", OnReelsStart);
			this.AutoBind<uint[]>("OnReelsStop", OnReelsStop);
			this.AutoBind<int>("OnBetsClear", ClearBets);
			this.AutoBind<int, EFruitsType, int>("OnBetsChanged", BetsChanged);
			this.AutoBind<EFruitGameStatus>("OnGameStatusChanged", OnGameStatusChanged);
			AutoBind("StopWinAnim", ResetAllSectors);
			AutoBind("OnFieldIdleActiveChanged", OnFieldIdleActiveChanged);
			this.AutoBind<int, bool>("OnChangePlayerVisible", OnChangePlayerVisible);
			// Applies the current FieldIdleActive value at start, so the idle show matches the
			// model without waiting for a change event.
			OnFieldIdleActiveChanged();
		}

		private void Initialize()
		{
			// Both tables are read in parallel by sector index, so _sectors needs at least 24
			// entries.
			int[] types = new int[]
			{
				5, 7, 2, 2, 3, 3, 1, 6, 6, 8, 3, 5, 5, 7, 0, 0, 3, 1, 1, 4, 4, 9, 3, 7
			};
			int[] jackpotIds = new int[]
			{
				0, 0, 50, 0, 0, 3, 0, 0, 3, 0, 0, 3, 0, 0, 3, 0, 0, 3, 0, 3, 0, 0, 0, 3
			};
			for (int i = 0; i < types.Length; i++)
			{
				_sectors[i].Initialize((EFruitsType)types[i], jackpotIds[i]);
			}
		}

		private void OnFieldIdleActiveChanged()
		{
			bool isActive = Model.GetBool("FieldIdleActive");
			// Only a real change of the flag starts or stops the coroutine, so repeated calls from
			// status changes never start a second idle show.
			if (isActive == _idleActive) return;
			_idleActive = isActive;
			// Stopping uses StopAllCoroutines, which also ends any coroutine of this component
			// that is running at the time.
			if (isActive)
				StartCoroutine(PlayIdleFieldAnimation());
			else
				StopAllCoroutines();
		}

		private void ClearBets(int id)
		{
			foreach (ReelSector reelSector in _sectors)
				reelSector.RemovePlayer(id);
		}

		private void BetsChanged(int id, EFruitsType type, int count)
		{
			_sectors.ForEach(sector =>
			{
				// Every sector showing the given type adds the player for a positive count and
				// removes it for zero or less.
				if (sector.CurrentType != type) return;
				if (count <= 0)
					sector.RemovePlayer(id);
				else
					sector.AddPlayer(id);
			});
		}

		private void OnChangePlayerVisible(int index, bool visible)
		{
			foreach (ReelSector sector in _sectors)
			{
				sector.ChangePlayerVisible();
			}
		}

		private void Play()
		{
			if (_isSpinning) return;
			_winSectors = null;
			_isSpinning = true;
			Model.EventManager.Invoke("OnSoundManagerLoop", "round_spin");
			foreach (ReelSector reelSector in _sectors)
				reelSector.ResetThis();
			StartCoroutine(PlayRoundAnim(0));
		}

		private void OnGameStatusChanged(EFruitGameStatus status)
		{
			OnFieldIdleActiveChanged();
			if (status != EFruitGameStatus.Bet) return;
			ResetAllSectors();
		}

		private void ResetAllSectors()
		{
			_isSpinning = false;
			foreach (ReelSector reelSector in _sectors)
				reelSector.ResetThis();
		}

		/// <summary>
		/// Server ids run opposite to the local array: with 24 sectors, server id 0 maps to index
		/// 23 and id 23 maps to index 0.
		/// </summary>
		private int TransformToSectorId(int serverSectorId) => _sectors.Length - serverSectorId - 1;

		private void OnReelsStart()
		{
			// Ends the idle show or an earlier spin first; Play itself returns early while
			// _isSpinning is still set.
			StopAllCoroutines();
			Play();
		}

		private void OnReelsStop(uint[] targetSectors)
		{
			_winSectors = targetSectors;
		}

		private IEnumerator PlayRoundAnim(int startId)
		{
			float timePerEach = _timeCyclePlay / _sectors.Length;
			// Play passes 0, which maps to the last index, so the first lap is short. Later laps
			// pass _sectors.Length - 1, which maps to index 0, and so cover the whole ring.
			for (int i = TransformToSectorId(startId); i < _sectors.Length; i++)
			{
				_sectors[i].PlayLight();
				yield return new WaitForSeconds(timePerEach);
			}
			StartCoroutine(_winSectors == null ? PlayRoundAnim(_sectors.Length - 1) : StopAnim());
		}

		private IEnumerator StopAnim()
		{
			_isSpinning = false;
			float timePerEach = _timeCyclePlay / _sectors.Length;
			// Example with 24 sectors and a threshold of 5: server id 20 gives startIndex 3. Since
			// 3 < 5, targ = -2 + 24 = 22. The first loop lights 0 to 21, and the second lights 22,
			// 23, 0, 1 and 2, wrapping so that targ ends at 3, the winner.
			int startIndex = TransformToSectorId((int)_winSectors[0]);
			int targ = startIndex;
			if (targ < _stopThreshold)
			{
				targ = startIndex - _stopThreshold;
				if (targ < 0)
					targ = _sectors.Length + targ;
			}
			else
				targ -= _stopThreshold;

			for (int i = 0; i < targ; i++)
			{
				_sectors[i].PlayLight();
				yield return new WaitForSeconds(timePerEach);
			}
			for (int i = 0; i < _stopThreshold; i++)
			{
				_sectors[targ].PlayLight();
				targ++;
				if (targ > _sectors.Length - 1)
					targ = 0;
				yield return new WaitForSeconds(timePerEach);
			}
			_sectors[targ].PlayWinEffect();
			Model.EventManager.Invoke("OnSoundManagerStop", "round_spin");
			// Entries after the first are further winners. A star flies from the first winner to
			// each of them in turn, and each lights only after its star's animation time.
			if (_winSectors.Length > 1)
			{
				Model.EventManager.Invoke("OnSoundManagerPlay", "lucky_win");
				ReelSector sectorFrom = _sectors[TransformToSectorId((int)_winSectors[0])];
				for (int i = 1; i < _winSectors.Length; i++)
				{
					int sectorToIndex = TransformToSectorId((int)_winSectors[i]);
					ReelsLuckyStar star = _stars.GetItem();
					Model.EventManager.Invoke("OnSoundManagerPlay", "lucky_sparkle");
					star.Play(sectorFrom.transform.position, _sectors[sectorToIndex].transform.position);
					yield return new WaitForSeconds(star.TimePlayAnim);
					_sectors[sectorToIndex].PlayWinEffect();
				}
			}
			// Raised only after every effect has finished; SPlayStopFruit waits for it before
			// changing to Win.
			Fsm.Invoke("OnFieldAnimationComplete");
		}

		private IEnumerator PlayIdleFieldAnimation()
		{
			// Starts at a random pattern from 0 to 2, since the integer maximum is exclusive, then
			// cycles 0, 1, 2, 0 until the coroutine is stopped.
			_currentIdleAnimId = UnityEngine.Random.Range(0, 3);
			_idleActive = true;
			int currentStartIndex = 0;
			// Each idle light opens for 40% of the cycle and closes for 60%; with the default 2.5
			// s, that is 1 s and 1.5 s.
			float timeIdleOpen = _idleCycleTime * 0.4f;
			float timeIdleClose = _idleCycleTime * 0.6f;
			while (true)
			{
				currentStartIndex = 0;
				if (_currentIdleAnimId == 0)
				{
					for (int j = 0; j < 24; j++)
					{
						for (int i = 0; i < 4; i++)
						{
							// Four sectors six apart light together, for example 0, 6, 12 and 18,
							// and the group shifts by one every 0.8 s.
							int index = (currentStartIndex + i * 6) % _sectors.Length;
							_sectors[index].PlayIdleLight(timeIdleOpen, timeIdleClose);
						}
						yield return new WaitForSeconds(0.8f);
						currentStartIndex = (currentStartIndex + 1) % _sectors.Length;
					}
					_currentIdleAnimId++;
				}
				if (_currentIdleAnimId == 1)
				{
					for (int j = 0; j < 24; j++)
					{
						for (int i = 0; i < 4; i++)
						{
							int index = (currentStartIndex + i * 6) % _sectors.Length;
							// This pattern lights adjacent pairs and shifts by two every 1.55 s.
							int nextIndex = (index + 1) % _sectors.Length;
							_sectors[index].PlayIdleLight(timeIdleOpen, timeIdleClose);
							_sectors[nextIndex].PlayIdleLight(timeIdleOpen, timeIdleClose);
						}
						yield return new WaitForSeconds(1.55f);
						currentStartIndex = (currentStartIndex + 2) % _sectors.Length;
					}
					_currentIdleAnimId++;
				}
				if (_currentIdleAnimId == 2)
				{
					bool even = true;
					for (int j = 0; j < 24; j++)
					{
						for (int i = 0; i < _sectors.Length; i++)
						{
							// The last pattern alternates even and odd indices every 2 s.
							if (even && i % 2 == 0)
								_sectors[i].PlayIdleLight(timeIdleOpen, timeIdleClose);
							if (!even && i % 2 != 0)
								_sectors[i].PlayIdleLight(timeIdleOpen, timeIdleClose);
						}
						yield return new WaitForSeconds(2f);
						even = !even;
					}
					_currentIdleAnimId = 0;
				}
			}
		}
	}
}
