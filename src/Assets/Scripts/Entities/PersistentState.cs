/*
 * Holds the player's saved progress, such as gold, top score, kills, chosen character and tutorial
 * and rating flags, plus UTC timestamps that pace prompts. Owned characters are bits in one int.
 * Each Should* method compares a stored time with DateTime.UtcNow, and the matching Showed* method
 * resets that time. Callers must call Showed* once the menu appears, or the prompt keeps
 * qualifying.
 */
using System;
using System.Runtime.Serialization;
using static EntityLibrary;
using U3DXT.iOS.Native;
using UnityEngine;

namespace Assets.Scripts.Entities
{
	/// <summary>
	///   ゲーム要素
	/// 
	/// セーブデータで最新かつ重要なものです。（プレイヤー用の）
	/// 適切なリソース（ゴールド、レベル）などを格納します
	/// </summary>
	[Serializable]
	public class PersistentState
	{
		/// <summary>
		///   ゲーム内マネー
		/// </summary>
		public int Gold;

		/// <summary>
		///   現在のトップスコア（難易度、最終クリアエリア）。
		/// </summary>
		public int TopScore;

		/// <summary>
		///  プレゼント抽選の通知をONにするかどうか
		/// </summary>
		public bool IsPrizeNotificationEnabled;

		/// <summary>
		///   キル数
		///   キャラクター入手の条件に使われています
		/// </summary>
		public int Kills;

		public DateTime LastPrizeDateTime = DateTime.MinValue;

		/// <summary>
		/// OptionalField lets saves written before these fields existed still deserialize.
		/// </summary>
		[OptionalField]
		public CharacterType Character = CharacterType.Man; // プレイヤー場に表示されるキャラクター

		[OptionalField]
		private bool _hasClickedRateUs; // レートを行を押したかどうか

		[OptionalField]
		private bool _hasCompletedTutorial; // チュートリアル実行済みかどうか

		// プレイヤーキャラクターが所有していたら、ビットを設定します
		private int ownedCharacters;

		/// <summary>
		/// Starts at creation time, so a new state counts as a fresh unlock for ShouldShowLikeUs
		/// during its first 10 minutes.
		/// </summary>
		[OptionalField]
		private DateTime _lastUnlockedCharacterTimeUtc = DateTime.UtcNow;

		/// <summary>
		/// MinValue makes the first free-prize check pass as soon as it is asked.
		/// </summary>
		[OptionalField]
		private DateTime _lastRandomPrizeUtc = DateTime.MinValue;

		[OptionalField]
		private int _randomPrizeCount;

		/// <summary>
		/// Starting at creation time makes the first gold ad wait 5 minutes.
		/// </summary>
		[OptionalField]
		private DateTime _lastAdShownUtc = DateTime.UtcNow;

		/// <summary>
		///  ゴールド追加
		/// </summary>
		public void AddGold(int goldToAdd)
		{
			Singleton<PersistenceManager>.Instance.State.Gold += goldToAdd;
		}

		/// <summary>
		/// キャラクターを所有しているか判定する
		/// </summary>
		public bool IsCharacterOwned(CharacterType i)
		{
			return IsCharacterOwned((int)i);
		}

		/// <summary>
		/// キャラクターを所有しているか判定する
		/// </summary>
		public bool IsCharacterOwned(int i)
		{
			// For CharacterType value 3 the mask is 1<<3 = 8. An int shift uses only the low 5
			// bits of i, so i and i+32 test the same bit.
			return ((ownedCharacters & (1 << i)) != 0);
		}

		/// <summary>
		/// キャラクターを所有背する
		/// </summary>
		public void SetCharacterOwned(CharacterType c)
		{
			// Returning early keeps the unlock time unchanged, so granting an owned character
			// again does not reopen the rating window.
			if (IsCharacterOwned(c)) return;

			_lastUnlockedCharacterTimeUtc = System.DateTime.UtcNow;
			IBDLog.Log("SetCharacterOwned:" + c, false);
			// Masking with 31 keeps the shift inside the int's 32 bits, the same bits
			// IsCharacterOwned reads.
			ownedCharacters |= (1 << ((int)c & 31));
		}

		/// <summary>
		///  所有するキャラクター情報をリセット
		/// </summary>
		public void ResetOwnedCharacters()
		{
			ownedCharacters = 0;
		}

		/// <summary>
		///  「高校レビューを評価する」ボタンを押したかどうか
		///  注意：ユーザーが推す可能性があるので、信用できない値です
		/// </summary>
		public bool HasClickedRateUs
		{
			get { return _hasClickedRateUs; }
			set { _hasClickedRateUs = value; }
		}

		/// <summary>
		///  ゲームの中のチュートリアル終わったか
		/// </summary>
		public bool HasCompletedTutorial
		{
			get { return _hasCompletedTutorial; }
			set { _hasCompletedTutorial = value; }
		}

		/// <summary>
		///  キャラクターを取得してから10分以内なら、レートを行メニューを表せます
		///  （もし、ユーザーはまだ評価してない場合）
		/// </summary>
		public bool ShouldShowLikeUs()
		{
			return !HasClickedRateUs && _lastUnlockedCharacterTimeUtc.AddMinutes(10f) > DateTime.UtcNow;
		}

		public void ShowedRandomCharMenu()
		{
		}

		public bool ShouldShowFreePrize()
		{
			// The wait grows with the count of prizes shown: at count 2 more than an hour must
			// pass since the last one, and from count 5 on it stays at 6 hours.
			switch (_randomPrizeCount)
			{
					// 1回目は1分後に表示される
				case 0:
					return _lastRandomPrizeUtc.AddMinutes(1d) < DateTime.UtcNow;

					// 2回目は30分後に表示される	
				case 1:
					return _lastRandomPrizeUtc.AddMinutes(30d) < DateTime.UtcNow;

					// 3回目は1時間後に表示される	
				case 2:
					return _lastRandomPrizeUtc.AddHours(1d) < DateTime.UtcNow;

					// 4回目は2時間後に表示される	
				case 3:
					return _lastRandomPrizeUtc.AddHours(2d) < DateTime.UtcNow;

					// 5回目は4時間後に表示される	
				case 4:
					return _lastRandomPrizeUtc.AddHours(4d) < DateTime.UtcNow;

					// 6回目以降は6時間後に表示される	
				default:
					return _lastRandomPrizeUtc.AddHours(6d) < DateTime.UtcNow;
			}
		}

		public void ShowedRandomPrizeMenu()
		{
			// Updating the count and the time together moves ShouldShowFreePrize to its next,
			// longer interval.
			_randomPrizeCount++;
			_lastRandomPrizeUtc = DateTime.UtcNow;
		}

		/// <summary>
		///  5分以上広告話していません場合、ゴールド無料用の広告を表示できます
		/// </summary>
		public bool ShouldShowEarnGold()
		{
			return _lastAdShownUtc.AddMinutes(5d) < DateTime.UtcNow;
		}

		/// <summary>
		///  広告表示済み
		/// </summary>
		public void ShowedAdvertisement()
		{
			_lastAdShownUtc = DateTime.UtcNow;
		}
	}
}
