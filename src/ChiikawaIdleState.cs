/*
 * Keeps one persistent player-progress record for an idle game inside a Unity component. The
 * record holds level, money, experience, knowledge, unlocked characters, per-job certificates,
 * equipment, activity cooldowns and a three-question rest quiz. Public methods validate their
 * input, change the private SaveData, then raise Changed through Touch (often via Notice, which
 * also sets the status message), and most of them write to disk. Load runs once from Awake: it
 * reads the JSON save or its backup, normalizes every field, grants capped offline rewards and
 * saves again. Cooldowns are absolute UTC tick deadlines, so they survive restarts, and the Drink
 * deadline doubles as the rest-quiz window, whose length follows the Work certificate grade.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ChiikawaAdventure
{
	/// <summary>
	/// The low execution order makes Unity run this Awake, and therefore Load, before components
	/// with a higher order, so their own Awake sees loaded progress.
	/// </summary>
	[DefaultExecutionOrder(-1000)]
	public sealed class ChiikawaIdleState : MonoBehaviour
	{
		/// <summary>
		/// Serialized with JsonUtility; the field initializers are the state of a brand-new game,
		/// and TryReadSave rejects any file whose Version is not 2.
		/// </summary>
		[Serializable] private sealed class SaveData
		{
			public int Version = 2;
			public int Level = 1;
			public double Money;
			public double Experience;
			public double Knowledge;
			/// <summary>
			/// Only the first character starts unlocked; Normalize resizes this to CharacterCount
			/// and forces index 0 back to true on every load.
			/// </summary>
			public bool[] Unlocked = new bool[] { true, false, false, false, false, false, false, false };
			/// <summary>
			/// Indexed by (int)JobKind; 0 means no certificate, and grades run 5 down to 1, as
			/// NextGrade shows, with 1 being the highest.
			/// </summary>
			public int[] Certificates = new int[4];
			public int SelectedCharacter;
			public List<EquipmentItem> Inventory = new List<EquipmentItem>();
			/// <summary>
			/// Item ids indexed by (int)ItemKind; a null entry is an empty slot, and ids must also
			/// appear in Inventory to count as equipped.
			/// </summary>
			public string[] Equipped = new string[5];
			public int CurrentJob;
			/// <summary>
			/// Stamped on every Save and read by Load to measure time spent offline.
			/// </summary>
			public long SavedUtcTicks;
			/// <summary>
			/// Per-job ready time in UTC ticks; 0 or any past value means the activity is
			/// available.
			/// </summary>
			public long[] NextActivityUtcTicks = new long[4];
			/// <summary>
			/// Mirrors the Drink entry of NextActivityUtcTicks; readers take the later of the two,
			/// and Normalize makes them equal.
			/// </summary>
			public long NextDrinkQuizUtcTicks;
			/// <summary>
			/// A year*10000+month*100+day key computed in UTC+9, compared against today's key to
			/// allow one fortune per day.
			/// </summary>
			public int LastFortuneDay;
			public bool RestQuizSessionActive;
			/// <summary>
			/// Distinct indexes into ChiikawaRestQuiz, one per question slot, checked by
			/// ValidRestQuizSession.
			/// </summary>
			public int[] RestQuizQuestions;
			/// <summary>
			/// Per-question rotation of 0 to 2 applied to the choices; because of how
			/// RestQuizChoices rotates, it is also the position of the answer counted as correct.
			/// </summary>
			public int[] RestQuizChoiceOffsets;
			public int RestQuizAnswered;
			public int RestQuizCorrect;
			public int RestQuizBonusMoney;
			/// <summary>
			/// The cooldown length that was in force when the current Drink deadline was set; it
			/// caps the reported remaining time and drives AlignDrinkCooldownWithWorkCertificate.
			/// </summary>
			public double DrinkCooldownLimitSeconds;
		}

		/// <summary>
		/// instance is the scene singleton; saveTimer accumulates unscaled seconds toward the next
		/// autosave.
		/// </summary>
		private static ChiikawaIdleState instance; private SaveData data = new SaveData(); private bool initialized; private float saveTimer; private string lastNotice = "치이카와의 작은 하루가 시작됐어요. 자동 토벌로 돈 2원과 경험치 2를 모아요.";
		/// <summary>
		/// Lazily finds a component in the scene when none has registered yet, so it can still
		/// return null if none exists.
		/// </summary>
		public static ChiikawaIdleState Instance { get { if (instance == null) instance = FindObjectOfType<ChiikawaIdleState>(); return instance; } }
		/// <summary>
		/// Adding the component runs Awake, which registers the singleton and loads the save before
		/// Create returns.
		/// </summary>
		public static ChiikawaIdleState Create() { return Instance != null ? Instance : new GameObject("Chiikawa Idle Progress").AddComponent<ChiikawaIdleState>(); }
		/// <summary>
		/// ModalOpen and IsExam are plain flags for callers; IsExam also blocks CanTakeExam and is
		/// cleared whenever an exam ends.
		/// </summary>
		public event Action Changed; public bool ModalOpen { get; set; } public bool IsExam { get; set; }
		/// <summary>
		/// Exam state lives only in memory and is not part of SaveData, so an exam in progress is
		/// not restored after a restart.
		/// </summary>
		private bool certificateExamActive; private JobKind certificateExamJob; private int certificateExamGrade;
		public bool CertificateExamInProgress { get { return certificateExamActive; } }
		public string SavePath { get { return Path.Combine(Application.persistentDataPath, "chiikawa-idle-v2.json"); } }

		/// <summary>
		/// Knowledge adds equipment knowledge on top of the stored value; data.Knowledge itself
		/// never includes gear.
		/// </summary>
		public int Level { get { return data.Level; } } public double Money { get { return data.Money; } } public double Experience { get { return data.Experience; } } public double Knowledge { get { return ChiikawaBalance.Safe(data.Knowledge + EquipmentKnowledge()); } }
		/// <summary>
		/// Base attack from level and total knowledge, plus the attack bonus of items in slots 0 to
		/// 2 only, capped at 100000000.
		/// </summary>
		public double RequiredExperience { get { return ChiikawaBalance.XPRequired(Level); } } public double Attack { get { double attack = ChiikawaBalance.BaseAttack(Level, Knowledge); for (int index = 0; index < 3; index++) { EquipmentItem equipped = Equipped((ItemKind)index); if (equipped != null) attack += equipped.AttackBonus; } return Math.Min(100000000d, ChiikawaBalance.Safe(attack)); } }
		/// <summary>
		/// Health is 100 + 12 per level + 3 per point of equipment knowledge; Lv.5 with 4 gear
		/// knowledge gives 100 + 60 + 12 = 172.
		/// </summary>
		public double Health { get { return Math.Min(100000000d, 100 + (Level * 12) + (EquipmentKnowledge() * 3)); } } public int SelectedCharacter { get { return data.SelectedCharacter; } }
		public IReadOnlyList<EquipmentItem> Inventory { get { return data.Inventory.AsReadOnly(); } } public string LastNotice { get { return lastNotice; } }
		public double DrinkQuizSecondsLeft { get { return ActivityCooldownSecondsLeft(JobKind.Drink); } }
		public double RestQuizCooldownSeconds { get { return ChiikawaBalance.RestQuizCooldown(CertificateGrade(JobKind.Work)); } }
		/// <summary>
		/// A session counts only while unanswered questions remain, the Drink cooldown is still
		/// running and the arrays are valid, so an expired cooldown silently ends it.
		/// </summary>
		public bool RestQuizInProgress { get { return data.RestQuizSessionActive && data.RestQuizAnswered < ChiikawaBalance.RestQuizQuestionCount && DrinkQuizSecondsLeft > 0d && ValidRestQuizSession(data); } }
		public int RestQuizAnswered { get { return data.RestQuizAnswered; } }
		public int RestQuizCorrect { get { return data.RestQuizCorrect; } }
		public int RestQuizBonusMoney { get { return data.RestQuizBonusMoney; } }
		/// <summary>
		/// Both question accessors return -1 when no session is running.
		/// </summary>
		public int RestQuizQuestionIndex { get { return RestQuizInProgress ? data.RestQuizQuestions[data.RestQuizAnswered] : -1; } }
		public int RestQuizCorrectChoice { get { return RestQuizInProgress ? data.RestQuizChoiceOffsets[data.RestQuizAnswered] : -1; } }
		/// <summary>
		/// original[i] lands at position (i + offset) % 3, so original[0] always sits at the
		/// offset, the choice scored correct; offset 2 places original[0], [1], [2] at 2, 0, 1.
		/// </summary>
		public string[] RestQuizChoices { get { if (!RestQuizInProgress) return new string[0]; string[] original = ChiikawaRestQuiz.Choices(RestQuizQuestionIndex); string[] shuffled = new string[3]; int offset = RestQuizCorrectChoice; for (int index = 0; index < shuffled.Length; index++) shuffled[(index + offset) % shuffled.Length] = original[index]; return shuffled; } }
		/// <summary>
		/// UTC+9 is obtained by adding nine hours to UTC before building the day key.
		/// </summary>
		public bool CanClaimDailyFortune { get { return data.LastFortuneDay < KstDayKey(DateTime.UtcNow.AddHours(9)); } }
		/// <summary>
		/// Seconds until the next UTC+9 midnight once today's fortune is claimed; at 23:00 in that
		/// zone it reports 3600.
		/// </summary>
		public double DailyFortuneSecondsLeft { get { DateTime kst = DateTime.UtcNow.AddHours(9); if (data.LastFortuneDay < KstDayKey(kst)) return 0d; return Math.Max(0d, (kst.Date.AddDays(1) - kst).TotalSeconds); } }
		/// <summary>
		/// Ignores invalid or unchanged jobs; it raises Changed but does not save, leaving
		/// persistence to the autosave.
		/// </summary>
		public JobKind CurrentJob { get { return (JobKind)data.CurrentJob; } set { if (!ValidJob(value) || data.CurrentJob == (int)value) return; data.CurrentJob = (int)value; Touch(); } }
		/// <summary>
		/// Relies on JobKind values from Hunt to Work being contiguous, since they index the
		/// four-entry per-job arrays directly.
		/// </summary>
		private static bool ValidJob(JobKind job) { return job >= JobKind.Hunt && job <= JobKind.Work; }
		private static bool ValidKind(ItemKind kind) { return kind >= ItemKind.Outfit && kind <= ItemKind.Cape; }
		/// <summary>
		/// Keys compare in calendar order because month and day each occupy two decimal digits.
		/// </summary>
		private static int KstDayKey(DateTime kst) { return kst.Year * 10000 + kst.Month * 100 + kst.Day; }

		/// <summary>
		/// A second instance destroys its own GameObject so only the first one loads and saves.
		/// </summary>
		private void Awake() { if (instance != null && instance != this) { Destroy(gameObject); return; } instance = this; Initialize(); }
		private void Initialize() { if (initialized) return; initialized = true; Load(); }
		/// <summary>
		/// Unscaled time keeps autosave running every 20 seconds even when Time.timeScale is 0.
		/// </summary>
		private void Update() { saveTimer += Time.unscaledDeltaTime; if (saveTimer < 20f) return; saveTimer = 0f; Save(); }
		private void OnApplicationPause(bool paused) { if (paused && initialized) Save(); }
		private void OnApplicationQuit() { if (initialized) Save(); }
		/// <summary>
		/// Only the registered instance saves and clears the static, so a destroyed duplicate
		/// cannot overwrite progress.
		/// </summary>
		private void OnDestroy() { if (instance != this) return; if (Application.isPlaying && initialized) Save(); instance = null; }
		/// <summary>
		/// Grows or shrinks the slot array to EquipmentSlotCount while keeping the ids that fit.
		/// </summary>
		private void EnsureEquipmentSlots() { if (data.Equipped != null && data.Equipped.Length == ChiikawaBalance.EquipmentSlotCount) return; string[] updated = new string[ChiikawaBalance.EquipmentSlotCount]; if (data.Equipped != null) Array.Copy(data.Equipped, updated, Math.Min(data.Equipped.Length, updated.Length)); data.Equipped = updated; }
		/// <summary>
		/// Sums knowledge bonuses from slots 0 to 2, the same slots Attack reads.
		/// </summary>
		private double EquipmentKnowledge() { double bonus = 0; for (int index = 0; index < 3; index++) { EquipmentItem equipped = Equipped((ItemKind)index); if (equipped != null) bonus += equipped.KnowledgeBonus; } return bonus; }
		/// <summary>
		/// Copying the delegate to a local keeps the null check and the call on the same list of
		/// handlers.
		/// </summary>
		private void Touch() { Action handler = Changed; if (handler != null) handler(); }
		private void Notice(string value) { lastNotice = value; Touch(); }

		/// <summary>
		/// Grants money, experience and knowledge for a job, applies level-ups and raises Changed
		/// without saving.
		/// </summary>
		public void AddRewards(JobKind job, double money, double xp, double knowledge, bool active=false, bool skipBonus=false)
		{
			if (!ValidJob(job)) return;
			// NaN, infinities and negatives become 0 before any bonus is applied.
			money = ChiikawaBalance.IsFinite(money) ? Math.Max(0, money) : 0; xp = ChiikawaBalance.IsFinite(xp) ? Math.Max(0, xp) : 0; knowledge = ChiikawaBalance.IsFinite(knowledge) ? Math.Max(0, knowledge) : 0;
			// Unless skipBonus is set, each positive value gets the job's flat certificate bonus,
			// while zero stays zero; base money 2 with bonus 3 becomes 5.
			money = skipBonus ? ChiikawaBalance.Safe(money) : CalculateReward(job, money); xp = skipBonus ? ChiikawaBalance.Safe(xp) : CalculateReward(job, xp); knowledge = skipBonus ? ChiikawaBalance.Safe(knowledge) : CalculateReward(job, knowledge);
			data.Money = ChiikawaBalance.Safe(data.Money + money);
			data.Experience = ChiikawaBalance.Safe(data.Experience + xp);
			data.Knowledge = ChiikawaBalance.Safe(data.Knowledge + knowledge);
			// A level-up notice replaces the reward summary; passive rewards without a level-up
			// leave the previous notice unchanged.
			int previous = Level; ApplyLevelUps();
			if (Level > previous) lastNotice = $"레벨 업! Lv.{Level} · 공격력 {ChiikawaBalance.Format(Attack)}";
			else if (active)
			{
				lastNotice = ChiikawaBalance.JobName(job) + " 완료! "; if (money > 0) lastNotice += "+" + ChiikawaBalance.Format(money) + "원  "; if (xp > 0) lastNotice += "경험치 +" + ChiikawaBalance.Format(xp) + "  "; if (knowledge > 0) lastNotice += "지식 +" + ChiikawaBalance.Format(knowledge);
			}
			Touch();
		}
		/// <summary>
		/// Each loop pays the current requirement and raises the level; Lv.1 needing 10 with 25 xp
		/// becomes Lv.2 with 15 xp, then checks Lv.2's requirement. The guard stops after 1000
		/// levels, and at MaxLevel experience is capped at the requirement.
		/// </summary>
		private void ApplyLevelUps() { int guard = 0; while (Level < ChiikawaBalance.MaxLevel && data.Experience >= RequiredExperience && guard++ < 1000) { data.Experience = ChiikawaBalance.Safe(data.Experience - RequiredExperience); data.Level++; } if (Level >= ChiikawaBalance.MaxLevel) data.Experience = Math.Min(data.Experience, RequiredExperience); }
		/// <summary>
		/// Rejects non-finite, negative or unaffordable amounts; on success raises Changed but does
		/// not save.
		/// </summary>
		public bool Spend(double amount) { if (!ChiikawaBalance.IsFinite(amount) || amount < 0 || data.Money < amount) return false; data.Money = Math.Max(0, data.Money - amount); Touch(); return true; }
		public double ActivityCooldownSecondsLeft(JobKind job)
		{
			if (!ValidJob(job)) return 0d;
			// A missing array entry reads as 0, meaning ready.
			long deadline = data.NextActivityUtcTicks != null && data.NextActivityUtcTicks.Length > (int)job ? data.NextActivityUtcTicks[(int)job] : 0L;
			if (job == JobKind.Drink) deadline = Math.Max(deadline, data.NextDrinkQuizUtcTicks);
			long now = DateTime.UtcNow.Ticks;
			if (deadline <= now) return 0d;
			// For Drink the limit is the stored one, or the current rest-quiz cooldown when none
			// is stored; other jobs use ActivityCooldownSeconds.
			double limit = job == JobKind.Drink ? data.DrinkCooldownLimitSeconds > 0d ? data.DrinkCooldownLimitSeconds : RestQuizCooldownSeconds : ChiikawaBalance.ActivityCooldownSeconds;
			// Every job is also capped by DrinkQuizCooldownSeconds, so a deadline pushed far ahead
			// by a clock change shows at most the limit; 7200 s left with a 1800 s limit reports
			// 1800.
			return Math.Min(Math.Min(ChiikawaBalance.DrinkQuizCooldownSeconds, limit), (deadline - now) / 10000000d);
		}
		private void SetActivityCooldownDeadline(JobKind job)
		{
			// Repairs a missing or wrongly sized array before indexing it by job.
			if (data.NextActivityUtcTicks == null || data.NextActivityUtcTicks.Length != 4) { long[] upgraded = new long[4]; if (data.NextActivityUtcTicks != null) Array.Copy(data.NextActivityUtcTicks, upgraded, Math.Min(4, data.NextActivityUtcTicks.Length)); data.NextActivityUtcTicks = upgraded; }
			double seconds = job == JobKind.Drink ? RestQuizCooldownSeconds : ChiikawaBalance.ActivityCooldownSeconds;
			// Drink writes both deadline fields and records the limit used, which later
			// realignment compares against.
			long deadline = DateTime.UtcNow.AddSeconds(seconds).Ticks; data.NextActivityUtcTicks[(int)job] = deadline; if (job == JobKind.Drink) { data.NextDrinkQuizUtcTicks = deadline; data.DrinkCooldownLimitSeconds = seconds; }
		}
		/// <summary>
		/// Always restarts the cooldown, then saves and notifies.
		/// </summary>
		private void WriteActivityCooldown(JobKind job) { SetActivityCooldownDeadline(job); Save(); Touch(); }
		/// <summary>
		/// Refuses while a cooldown runs; FinishActivityCooldown below restarts it unconditionally.
		/// </summary>
		public bool TryStartActivityCooldown(JobKind job) { if (!ValidJob(job) || ActivityCooldownSecondsLeft(job) > 0d) return false; WriteActivityCooldown(job); return true; }
		public void FinishActivityCooldown(JobKind job) { if (ValidJob(job)) WriteActivityCooldown(job); }
		public bool TryStartDrinkQuizCooldown() { return TryStartActivityCooldown(JobKind.Drink); }
		private static bool ValidRestQuizSession(SaveData save)
		{
			// Sizes must equal RestQuizQuestionCount, the answered count must lie within it, and
			// the correct count cannot exceed the answered count.
			int available = ChiikawaRestQuiz.Count; int required = ChiikawaBalance.RestQuizQuestionCount; if (save.RestQuizQuestions == null || save.RestQuizQuestions.Length != required || save.RestQuizChoiceOffsets == null || save.RestQuizChoiceOffsets.Length != required || save.RestQuizAnswered < 0 || save.RestQuizAnswered > required || save.RestQuizCorrect < 0 || save.RestQuizCorrect > save.RestQuizAnswered) return false;
			// Each question must index an existing entry, each offset must be 0 to 2, and no
			// question may repeat.
			for (int index = 0; index < required; index++) { if (save.RestQuizQuestions[index] < 0 || save.RestQuizQuestions[index] >= available || save.RestQuizChoiceOffsets[index] < 0 || save.RestQuizChoiceOffsets[index] > 2) return false; for (int earlier = 0; earlier < index; earlier++) if (save.RestQuizQuestions[earlier] == save.RestQuizQuestions[index]) return false; }
			return true;
		}
		public bool TryBeginRestQuiz()
		{
			// A running session is resumed with true; a new one needs the Drink cooldown finished
			// and enough questions to draw from.
			if (RestQuizInProgress) return true; if (DrinkQuizSecondsLeft > 0d || ChiikawaRestQuiz.Count < ChiikawaBalance.RestQuizQuestionCount) return false;
			int count = ChiikawaBalance.RestQuizQuestionCount; int[] pool = new int[ChiikawaRestQuiz.Count]; for (int index = 0; index < pool.Length; index++) pool[index] = index;
			data.RestQuizQuestions = new int[count]; data.RestQuizChoiceOffsets = new int[count];
			// Partial Fisher-Yates shuffle: each slot swaps in a random unpicked index from slot
			// onward (Range's upper bound is exclusive), so questions never repeat.
			for (int slot = 0; slot < count; slot++) { int pick = UnityEngine.Random.Range(slot, pool.Length); int swap = pool[pick]; pool[pick] = pool[slot]; pool[slot] = swap; data.RestQuizQuestions[slot] = swap; data.RestQuizChoiceOffsets[slot] = UnityEngine.Random.Range(0, 3); }
			// Starting the session also starts the Drink cooldown, so the quiz must be answered
			// inside that window or it lapses.
			data.RestQuizAnswered = data.RestQuizCorrect = data.RestQuizBonusMoney = 0; data.RestQuizSessionActive = true; SetActivityCooldownDeadline(JobKind.Drink); Save(); Notice("휴식 퀴즈 3문항! 모두 맞히면 행운돈 1~500원을 받아요."); return true;
		}
		public bool SubmitRestQuizAnswer(int choice, out bool correct, out int bonusMoney)
		{
			// Invalid choices or no session return false without consuming a question.
			correct = false; bonusMoney = 0; if (choice < 0 || choice > 2 || !RestQuizInProgress) return false;
			correct = choice == data.RestQuizChoiceOffsets[data.RestQuizAnswered]; data.RestQuizAnswered++;
			// A correct answer adds Drink's active experience and knowledge with the certificate
			// bonus; the money from ActiveRewards is not granted.
			if (correct) { data.RestQuizCorrect++; double money, xp, knowledge; ChiikawaBalance.ActiveRewards(JobKind.Drink, out money, out xp, out knowledge); data.Experience = ChiikawaBalance.Safe(data.Experience + CalculateReward(JobKind.Drink, xp)); data.Knowledge = ChiikawaBalance.Safe(data.Knowledge + CalculateReward(JobKind.Drink, knowledge)); ApplyLevelUps(); }
			// After the last question the session closes; a perfect score draws inclusive bonus
			// money between lower and upper, and the cooldown is realigned to the current Work
			// grade.
			if (data.RestQuizAnswered == ChiikawaBalance.RestQuizQuestionCount) { data.RestQuizSessionActive = false; if (data.RestQuizCorrect == ChiikawaBalance.RestQuizQuestionCount) { int lower, upper; ChiikawaBalance.RestQuizBonusRange(UnityEngine.Random.Range(0, 10000), CertificateGrade(JobKind.Work), out lower, out upper); bonusMoney = UnityEngine.Random.Range(lower, upper + 1); data.RestQuizBonusMoney = bonusMoney; data.Money = ChiikawaBalance.Safe(data.Money + bonusMoney); } AlignDrinkCooldownWithWorkCertificate(); }
			Save(); Notice((data.RestQuizAnswered == ChiikawaBalance.RestQuizQuestionCount ? "휴식 퀴즈 " + data.RestQuizCorrect + "/" + ChiikawaBalance.RestQuizQuestionCount + " 정답!" + (bonusMoney > 0 ? " 행운돈 " + bonusMoney + "원 획득!" : " 다음 시간에 다시 도전해요.") : (correct ? "정답! " : "아쉬워요. ") + data.RestQuizAnswered + "/" + ChiikawaBalance.RestQuizQuestionCount + "문항을 풀었어요.")); return true;
		}
		/// <summary>
		/// Out-of-range indexes read as locked instead of throwing.
		/// </summary>
		public bool IsUnlocked(int index) { return index >= 0 && index < ChiikawaBalance.CharacterCount && data.Unlocked[index]; }
		public bool BuyCharacter(int index)
		{
			// Index 0 is the starting character and cannot be bought.
			if (index <= 0 || index >= ChiikawaBalance.CharacterCount || IsUnlocked(index)) return false; double price = ChiikawaBalance.CharacterPrice(index);
			// Spend has already raised Changed when it succeeds; on failure only this notice is
			// shown.
			if (!Spend(price)) { Notice("돈이 부족해요. " + ChiikawaBalance.Format(price) + "원이 필요해요."); return false; }
			data.Unlocked[index] = true; Notice(ChiikawaBalance.CharacterName(index) + "가 친구가 되었어요! 마이룸에서 함께할 수 있어요."); Save(); return true;
		}
		public bool SelectCharacter(int index) { if (!IsUnlocked(index)) { Notice("상점에서 먼저 이 친구를 만나 주세요."); return false; } data.SelectedCharacter = index; Notice(ChiikawaBalance.CharacterName(index) + "와 함께 모험해요."); Save(); return true; }
		/// <summary>
		/// Invalid jobs report grade 0, meaning no certificate.
		/// </summary>
		public int CertificateGrade(JobKind job) { return ValidJob(job) ? data.Certificates[(int)job] : 0; }
		public int RewardBonus(JobKind job) { return ChiikawaBalance.CertificateBonus(CertificateGrade(job)); }
		/// <summary>
		/// Adds the flat bonus only to a positive finite base; 0, negative or NaN yields 0, while
		/// base 4 with bonus 2 yields 6.
		/// </summary>
		public double CalculateReward(JobKind job, double baseValue) { return ValidJob(job) && ChiikawaBalance.IsFinite(baseValue) && baseValue > 0 ? ChiikawaBalance.Safe(baseValue + RewardBonus(job)) : 0; }
		/// <summary>
		/// Always reports 1 for any job.
		/// </summary>
		public double Multiplier(JobKind job) { return 1; }
		/// <summary>
		/// Maps 0 to 5, 5 to 4 and so on down to 1, then 1 to 0, which means no further grade
		/// exists.
		/// </summary>
		public int NextGrade(JobKind job) { int grade = CertificateGrade(job); return grade == 0 ? 5 : grade <= 1 ? 0 : grade - 1; }
		public bool CanTakeExam(JobKind job, out string reason)
		{
			if (!ValidJob(job)) { reason = "시험을 선택해 주세요."; return false; }
			if (certificateExamActive || IsExam) { reason = "진행 중인 시험을 먼저 끝내 주세요."; return false; }
			int grade = NextGrade(job); if (grade == 0) { reason = "이미 최고 등급인 1급 자격증을 갖고 있어요."; return false; }
			int level = ChiikawaBalance.ExamLevel(job, grade); double requiredAttack = ChiikawaBalance.ExamAttack(job, grade); double requiredKnowledge = ChiikawaBalance.ExamKnowledge(job, grade); double fee = ChiikawaBalance.ExamFee(job, grade);
			// Money is checked against the fee here, so the later deduction in
			// TryBeginCertificateExam cannot go negative.
			if (!ChiikawaBalance.MeetsExamRequirements(job, grade, Level, Attack, Knowledge) || !ChiikawaBalance.IsFinite(Money) || Money < fee) { reason = ChiikawaBalance.GradeLabel(grade) + " 응시 조건: Lv." + level + " / 공격력 " + ChiikawaBalance.Format(requiredAttack) + " / 지식 " + ChiikawaBalance.Format(requiredKnowledge) + " / 응시료 " + (fee > 0 ? ChiikawaBalance.Format(fee) + "원" : "무료"); return false; }
			reason = ChiikawaBalance.JobName(job) + " " + ChiikawaBalance.GradeLabel(grade) + " 시험 준비 완료"; return true;
		}
		public bool TryBeginCertificateExam(JobKind job, out string reason)
		{
			if (!CanTakeExam(job, out reason)) return false; int grade = NextGrade(job); double fee = ChiikawaBalance.ExamFee(job, grade);
			// Records which job and grade were approved; only a matching FinishCertificateExam can
			// issue that grade.
			certificateExamActive = true; certificateExamJob = job; certificateExamGrade = grade; IsExam = true; data.Money = ChiikawaBalance.Safe(data.Money - fee);
			Save(); Notice(ChiikawaBalance.JobName(job) + " " + ChiikawaBalance.GradeLabel(grade) + " 시험 시작 · " + (fee > 0 ? "응시료 " + ChiikawaBalance.Format(fee) + "원 지불" : "무료 응시")); return true;
		}
		/// <summary>
		/// Clears exam state and notifies only if something was actually active.
		/// </summary>
		public void EndCertificateExam() { bool changed = certificateExamActive || IsExam; certificateExamActive = false; certificateExamGrade = 0; certificateExamJob = JobKind.Hunt; IsExam = false; if (changed) Touch(); }
		public bool FinishCertificateExam(JobKind job, bool passed)
		{
			// A failed or mismatched result ends the exam without refunding the fee.
			if (!passed || !certificateExamActive || certificateExamJob != job) { EndCertificateExam(); return false; }
			bool issued = TryIssueCertificate(job);
			if (!issued) EndCertificateExam(); return issued;
		}
		/// <summary>
		/// Goes through the same approval checks, so it issues nothing without an approved exam.
		/// </summary>
		public void AwardCertificate(JobKind job) { TryIssueCertificate(job); }
		private bool TryIssueCertificate(JobKind job)
		{
			// The grade must still be the job's next grade, so a certificate cannot be applied
			// twice for one exam.
			if (!certificateExamActive || certificateExamJob != job || certificateExamGrade != NextGrade(job)) { Notice("승인된 시험에 합격해야 자격증을 발급받을 수 있어요."); return false; }
			data.Certificates[(int)job] = certificateExamGrade;
			// A new Work grade changes the rest-quiz cooldown; during a session the realignment is
			// deferred to the session's end.
			if (job == JobKind.Work && !RestQuizInProgress) AlignDrinkCooldownWithWorkCertificate();
			certificateExamActive = false; certificateExamGrade = 0; certificateExamJob = JobKind.Hunt; IsExam = false; Save();
			Notice("합격! " + ChiikawaBalance.JobName(job) + " " + ChiikawaBalance.GradeLabel(CertificateGrade(job)) + " · 해당 활동의 획득 보상 +" + RewardBonus(job)); return true;
		}
		private void AlignDrinkCooldownWithWorkCertificate()
		{
			// `excess` is how much the stored limit exceeds the limit for the current Work grade.
			// The Drink deadline is pulled earlier by that gap, but never before now. If the
			// stored limit was 3600 s, the new one is 1800 s and 2500 s remain, the deadline moves
			// to 700 s from now.
			double currentLimit = RestQuizCooldownSeconds; double excess = Math.Max(0d, (data.DrinkCooldownLimitSeconds > 0d ? data.DrinkCooldownLimitSeconds : ChiikawaBalance.DrinkQuizCooldownSeconds) - currentLimit); long deadline = Math.Max(data.NextDrinkQuizUtcTicks, data.NextActivityUtcTicks != null && data.NextActivityUtcTicks.Length > (int)JobKind.Drink ? data.NextActivityUtcTicks[(int)JobKind.Drink] : 0L); long now = DateTime.UtcNow.Ticks;
			// An already expired deadline is cleared to 0 rather than kept as a past time.
			if (deadline > now && excess > 0d) deadline = Math.Max(now, deadline - (long)(excess * 10000000d)); else if (deadline <= now) deadline = 0L;
			// Both Drink deadlines get the same value, and the new limit is stored for later
			// comparisons.
			data.NextDrinkQuizUtcTicks = deadline; if (data.NextActivityUtcTicks == null || data.NextActivityUtcTicks.Length != 4) data.NextActivityUtcTicks = new long[4]; data.NextActivityUtcTicks[(int)JobKind.Drink] = deadline; data.DrinkCooldownLimitSeconds = currentLimit;
		}
		/// <summary>
		/// Rarity is only range-checked; the item comes from a single-item random box of the kind.
		/// </summary>
		public bool TryBuyBox(ItemKind kind, ItemRarity rarity, out EquipmentItem item) { item = null; if (rarity < ItemRarity.Common || rarity > ItemRarity.Legendary) return false; EquipmentItem[] result = BuyRandomBox(kind, false); if (result.Length == 0) return false; item = result[0]; return true; }
		public EquipmentItem[] BuyRandomBox(ItemKind kind, bool onePlusOne)
		{
			IReadOnlyList<EquipmentItem> pool = ChiikawaBalance.BoxPool(kind); if (pool.Count == 0) return new EquipmentItem[0];
			// The price depends only on whether the box is one-plus-one.
			double price = ChiikawaBalance.RandomBoxPrice(onePlusOne); if (!ChiikawaBalance.IsFinite(data.Money) || data.Money < price) { Notice("돈이 부족해요. 이 상자는 " + ChiikawaBalance.Format(price) + "원이에요."); return new EquipmentItem[0]; }
			EnsureEquipmentSlots(); data.Money = ChiikawaBalance.Safe(data.Money - price);
			EquipmentItem[] items = new EquipmentItem[onePlusOne ? 2 : 1]; string message = "상자에서 "; int duplicates = 0;
			// Items already owned, including one drawn earlier in the same box, refund 300 each,
			// so a one-plus-one of two duplicates returns 600. The first item of a kind is
			// auto-equipped.
			for (int slot = 0; slot < items.Length; slot++) { EquipmentItem drawn = ChiikawaBalance.ItemFromId(pool[UnityEngine.Random.Range(0, pool.Count)].Id); items[slot] = drawn; if (slot > 0) message += ", "; message += drawn.Name; if (FindItem(drawn.Id) != null) { data.Money = ChiikawaBalance.Safe(data.Money + 300d); duplicates++; continue; } bool equip = !data.Inventory.Exists(owned => owned != null && owned.Kind == drawn.Kind); data.Inventory.Add(drawn); if (equip) data.Equipped[(int)drawn.Kind] = drawn.Id; }
			Save(); Notice(message + " 획득!" + (duplicates > 0 ? " 중복 " + duplicates + "개는 " + duplicates * 300 + "원으로 교환했어요." : "")); return items;
		}
		public bool BuyAccessory(int variant)
		{
			// Make returns null for an unknown variant, which ends the purchase before any money
			// moves.
			EquipmentItem item = ChiikawaAccessories.Make(variant); if (item == null) return false;
			if (FindItem(item.Id) != null) { Notice("이미 갖고 있는 소품이에요. 마이룸에서 장착해 주세요."); return false; }
			double price = ChiikawaAccessories.Price(variant); if (!ChiikawaBalance.IsFinite(data.Money) || data.Money < price) { Notice("돈이 부족해요. 이 소품은 " + ChiikawaBalance.Format(price) + "원이에요."); return false; }
			// Auto-equips only when no accessory is owned yet; money is deducted after the checks
			// pass.
			EnsureEquipmentSlots(); bool equip = !data.Inventory.Exists(owned => owned != null && owned.Kind == ItemKind.Accessory); data.Money = ChiikawaBalance.Safe(data.Money - price); data.Inventory.Add(item); if (equip) data.Equipped[(int)ItemKind.Accessory] = item.Id;
			Save(); Notice(item.Name + " 구입! 마이룸에서 소품을 장착할 수 있어요."); return true;
		}
		public bool BuyCostume(ItemKind kind, int design)
		{
			EquipmentItem item = ChiikawaCostumes.Make(kind, design); if (item == null) return false;
			if (FindItem(item.Id) != null) { Notice("이미 갖고 있는 의상이에요. 마이룸에서 장착해 주세요."); return false; }
			double price = ChiikawaCostumes.Price(kind, design); if (!ChiikawaBalance.IsFinite(data.Money) || data.Money < price) { Notice("돈이 부족해요. 이 의상은 " + ChiikawaBalance.Format(price) + "원이에요."); return false; }
			// Same flow as accessories, keyed by the costume's own kind.
			EnsureEquipmentSlots(); bool equip = !data.Inventory.Exists(owned => owned != null && owned.Kind == kind); data.Money = ChiikawaBalance.Safe(data.Money - price); data.Inventory.Add(item); if (equip) data.Equipped[(int)kind] = item.Id;
			Save(); Notice(item.Name + " 구입! 마이룸에서 장착할 수 있어요."); return true;
		}
		public int ClaimDailyFortune()
		{
			// Returns 0 when today's fortune, by UTC+9 day, was already claimed.
			int today = KstDayKey(DateTime.UtcNow.AddHours(9)); if (data.LastFortuneDay >= today) return 0;
			data.LastFortuneDay = today; int roll = UnityEngine.Random.Range(0, 10000);
			// Out of 10000 rolls: 7000 give 1-30, 2300 give 31-100, 600 give 101-300, 90 give
			// 301-1000 and 10 give 1001-5000; Range's upper bound is exclusive.
			int reward = roll < 7000 ? UnityEngine.Random.Range(1, 31) : roll < 9300 ? UnityEngine.Random.Range(31, 101) : roll < 9900 ? UnityEngine.Random.Range(101, 301) : roll < 9990 ? UnityEngine.Random.Range(301, 1001) : UnityEngine.Random.Range(1001, 5001);
			data.Money = ChiikawaBalance.Safe(data.Money + reward); Save(); Notice("오늘의 행운돈 " + ChiikawaBalance.Format(reward) + "원을 받았어요! 내일 다시 이야기해요."); return reward;
		}
		/// <summary>
		/// Linear search by id; null or empty ids never match.
		/// </summary>
		private EquipmentItem FindItem(string id) { if (string.IsNullOrEmpty(id)) return null; for (int i = 0; i < data.Inventory.Count; i++) if (data.Inventory[i].Id == id) return data.Inventory[i]; return null; }
		/// <summary>
		/// Equipping replaces whatever id occupied that kind's slot.
		/// </summary>
		public void Equip(string id) { EquipmentItem item = FindItem(id); if (item == null || !ValidKind(item.Kind)) return; EnsureEquipmentSlots(); data.Equipped[(int)item.Kind] = item.Id; Notice(item.Name + " 장착! 공격력 " + ChiikawaBalance.Format(Attack) + " · 지식 " + ChiikawaBalance.Format(Knowledge)); Save(); }
		/// <summary>
		/// Clears the slot only; the item stays in Inventory.
		/// </summary>
		public void Unequip(ItemKind kind) { EquipmentItem item = Equipped(kind); if (item == null) return; data.Equipped[(int)kind] = null; Notice(item.Name + " 장착을 해제했어요. 소지품은 그대로 보관돼요."); Save(); }
		/// <summary>
		/// Returns null unless the stored id is owned and its kind matches the slot.
		/// </summary>
		public EquipmentItem Equipped(ItemKind kind) { if (!ValidKind(kind) || data.Equipped == null || data.Equipped.Length <= (int)kind) return null; EquipmentItem equipped = FindItem(data.Equipped[(int)kind]); return equipped != null && equipped.Kind == kind ? equipped : null; }

		public void Save()
		{
			// Nothing is written outside play mode or before Load has run, so the default record
			// never overwrites a file that was not read.
			if (!Application.isPlaying || !initialized) return; data.SavedUtcTicks = DateTime.UtcNow.Ticks;
			// Writes a .tmp file first, then swaps it in and keeps the previous file as .bak;
			// where File.Replace fails it falls back to copies.
			try { string directory = Path.GetDirectoryName(SavePath); if (!Directory.Exists(directory)) Directory.CreateDirectory(directory); string temporaryPath = SavePath + ".tmp"; File.WriteAllText(temporaryPath, JsonUtility.ToJson(data, true)); if (File.Exists(SavePath)) { try { File.Replace(temporaryPath, SavePath, SavePath + ".bak"); } catch (PlatformNotSupportedException) { File.Copy(SavePath, SavePath + ".bak", true); File.Copy(temporaryPath, SavePath, true); File.Delete(temporaryPath); } catch (IOException) { File.Copy(SavePath, SavePath + ".bak", true); File.Copy(temporaryPath, SavePath, true); File.Delete(temporaryPath); } } else { File.Move(temporaryPath, SavePath); } }
			catch (Exception exception) { Debug.LogWarning("Chiikawa progress could not be saved: " + exception.Message); lastNotice = "저장에 실패했어요. 저장 폴더의 공간과 권한을 확인해 주세요."; }
		}
		private void Load()
		{
			if (!Application.isPlaying) return;
			bool hadSave = File.Exists(SavePath); SaveData loaded;
			// Falls back to .bak; if both fail it starts fresh and copies an unreadable primary
			// file aside under a timestamped name.
			if (!TryReadSave(SavePath, out loaded)) { if (TryReadSave(SavePath + ".bak", out loaded)) { lastNotice = "이전 자동 저장을 복구했어요."; } else { data = new SaveData(); if (hadSave) { lastNotice = "저장 파일을 읽지 못해 새 하루를 시작해요. 원본 파일은 복구용으로 보관했어요."; try { File.Copy(SavePath, SavePath + ".corrupt-" + DateTime.UtcNow.Ticks); } catch (Exception exception) { Debug.LogWarning("Chiikawa save recovery copy failed: " + exception.Message); } } return; } }
			// Offline time is clamped to 0..28800 s (eight hours), and a save stamped in the
			// future counts as 0.
			data = loaded; ApplyLevelUps(); long savedTicks = data.SavedUtcTicks; double offline = savedTicks > 0 && savedTicks <= DateTime.UtcNow.Ticks ? (new TimeSpan(DateTime.UtcNow.Ticks - savedTicks)).TotalSeconds : 0; offline = Math.Min(28800d, Math.Max(0, offline));
			// Absences under 10 seconds grant nothing.
			if (offline >= 10)
			{
				double idleMoney, idleXp, idleKnowledge; ChiikawaBalance.IdleRewards(CurrentJob, out idleMoney, out idleXp, out idleKnowledge);
				// Counts whole intervals times the efficiency factor; with a 5 s interval, 3600 s
				// away gives 720 intervals before that factor.
				double moneyCount = Math.Floor(offline / ChiikawaBalance.IdleInterval) * ChiikawaBalance.OfflineEfficiency;
				double xpCount = Math.Floor(offline / ChiikawaBalance.IdleInterval) * ChiikawaBalance.OfflineEfficiency;
				double knowledgeCount = Math.Floor(offline / ChiikawaBalance.IdleKnowledgeInterval) * ChiikawaBalance.OfflineEfficiency;
				// The bonus is applied per interval by CalculateReward, and skipBonus stops
				// AddRewards from adding it again; the offline message replaces any level-up
				// notice.
				AddRewards(CurrentJob, CalculateReward(CurrentJob, idleMoney) * moneyCount, CalculateReward(CurrentJob, idleXp) * xpCount, CalculateReward(CurrentJob, idleKnowledge) * knowledgeCount, false, true); lastNotice = "다시 만나 반가워요! " + Math.Floor(offline / 60).ToString() + "분 동안의 " + ChiikawaBalance.JobName(CurrentJob) + " 보상 (효율 50%, 최대 8시간)을 받았어요.";
			}
			// Saving even without rewards restamps SavedUtcTicks so the same absence is not paid
			// twice.
			Save();
		}
		private bool TryReadSave(string path, out SaveData loaded)
		{
			loaded = null; if (!File.Exists(path)) return false;
			// Normalize runs only on a file with the expected version.
			try { loaded = JsonUtility.FromJson<SaveData>(File.ReadAllText(path)); if (loaded == null || loaded.Version != 2) return false; Normalize(loaded); return true; }
			catch (Exception exception) { Debug.LogWarning("Chiikawa save could not be read: " + exception.Message); loaded = null; return false; }
		}
		private static void Normalize(SaveData save)
		{
			// Clamps level, sanitizes numbers and drops a fortune day later than today so a moved
			// clock cannot block claims.
			save.Level = Math.Max(1, Math.Min(ChiikawaBalance.MaxLevel, save.Level)); save.Money = ChiikawaBalance.Safe(save.Money); save.Experience = ChiikawaBalance.Safe(save.Experience); save.Knowledge = ChiikawaBalance.Safe(save.Knowledge); save.LastFortuneDay = Math.Max(0, Math.Min(save.LastFortuneDay, KstDayKey(DateTime.UtcNow.AddHours(9))));
			// A longer stored Drink limit survives only during an active valid session, capped at
			// DrinkQuizCooldownSeconds; otherwise the current Work grade's limit applies, and the
			// deadline is clamped to now plus that limit.
			DateTime now = DateTime.UtcNow; double drinkLimit = ChiikawaBalance.RestQuizCooldown(save.Certificates != null && save.Certificates.Length > (int)JobKind.Work ? save.Certificates[(int)JobKind.Work] : 0); bool activeRestQuiz = save.RestQuizSessionActive && save.RestQuizAnswered < ChiikawaBalance.RestQuizQuestionCount && ValidRestQuizSession(save); save.DrinkCooldownLimitSeconds = activeRestQuiz && ChiikawaBalance.IsFinite(save.DrinkCooldownLimitSeconds) && save.DrinkCooldownLimitSeconds >= drinkLimit ? Math.Min(ChiikawaBalance.DrinkQuizCooldownSeconds, save.DrinkCooldownLimitSeconds) : drinkLimit; long drinkMaximum = now.AddSeconds(save.DrinkCooldownLimitSeconds).Ticks; save.NextDrinkQuizUtcTicks = Math.Max(0L, Math.Min(save.NextDrinkQuizUtcTicks, drinkMaximum));
			if (save.NextActivityUtcTicks == null || save.NextActivityUtcTicks.Length != 4) { long[] cooldowns = new long[4]; if (save.NextActivityUtcTicks != null) Array.Copy(save.NextActivityUtcTicks, cooldowns, Math.Min(4, save.NextActivityUtcTicks.Length)); save.NextActivityUtcTicks = cooldowns; }
			// Other jobs' deadlines are clamped to now plus ActivityCooldownSeconds.
			for (int job = 0; job < 4; job++) save.NextActivityUtcTicks[job] = Math.Max(0, Math.Min(save.NextActivityUtcTicks[job], job == (int)JobKind.Drink ? drinkMaximum : now.AddSeconds(ChiikawaBalance.ActivityCooldownSeconds).Ticks));
			// Both Drink fields take the later value, matching how the readers combine them.
			long drinkDeadline = Math.Max(save.NextActivityUtcTicks[(int)JobKind.Drink], save.NextDrinkQuizUtcTicks); save.NextActivityUtcTicks[(int)JobKind.Drink] = save.NextDrinkQuizUtcTicks = drinkDeadline;
			if (!ValidRestQuizSession(save)) { save.RestQuizSessionActive = false; save.RestQuizQuestions = save.RestQuizChoiceOffsets = null; save.RestQuizAnswered = save.RestQuizCorrect = save.RestQuizBonusMoney = 0; }
			else { save.RestQuizBonusMoney = save.RestQuizAnswered == ChiikawaBalance.RestQuizQuestionCount && save.RestQuizCorrect == ChiikawaBalance.RestQuizQuestionCount ? Math.Max(0, Math.Min(500, save.RestQuizBonusMoney)) : 0; if (save.RestQuizAnswered == ChiikawaBalance.RestQuizQuestionCount || drinkDeadline <= now.Ticks || save.RestQuizBonusMoney > 0) save.RestQuizSessionActive = false; }
			// Resizes while keeping entries that fit, then re-unlocks the starting character.
			if (save.Unlocked == null || save.Unlocked.Length != ChiikawaBalance.CharacterCount) { bool[] unlocked = new bool[ChiikawaBalance.CharacterCount]; if (save.Unlocked != null) Array.Copy(save.Unlocked, unlocked, Math.Min(save.Unlocked.Length, unlocked.Length)); save.Unlocked = unlocked; } save.Unlocked[0] = true;
			// A selection that is out of range or locked falls back to the starting character.
			if (save.SelectedCharacter < 0 || save.SelectedCharacter >= ChiikawaBalance.CharacterCount || !save.Unlocked[save.SelectedCharacter]) save.SelectedCharacter = 0;
			if (save.Certificates == null || save.Certificates.Length != 4) { int[] certificates = new int[4]; if (save.Certificates != null) Array.Copy(save.Certificates, certificates, Math.Min(save.Certificates.Length, certificates.Length)); save.Certificates = certificates; }
			// Grades outside 0..5 reset to 0.
			for (int job = 0; job < 4; job++) if (save.Certificates[job] < 0 || save.Certificates[job] > 5) save.Certificates[job] = 0;
			if (save.CurrentJob < (int)JobKind.Hunt || save.CurrentJob > (int)JobKind.Work) save.CurrentJob = (int)JobKind.Hunt;
			if (save.Equipped == null || save.Equipped.Length != ChiikawaBalance.EquipmentSlotCount) { string[] equipped = new string[ChiikawaBalance.EquipmentSlotCount]; if (save.Equipped != null) Array.Copy(save.Equipped, equipped, Math.Min(save.Equipped.Length, equipped.Length)); save.Equipped = equipped; }
			// Inventory is rebuilt from ItemFromId, dropping nulls, unknown ids and repeats, so
			// stored item stats are replaced by fresh ones.
			var cleanInventory = new List<EquipmentItem>(); var owned = new HashSet<string>(); if (save.Inventory != null) foreach (EquipmentItem candidate in save.Inventory) { EquipmentItem item = candidate == null ? null : ChiikawaBalance.ItemFromId(candidate.Id); if (item != null && owned.Add(item.Id)) cleanInventory.Add(item); } save.Inventory = cleanInventory;
			// A slot keeps its id only if the item exists, matches the slot's kind and is owned.
			for (int slot = 0; slot < ChiikawaBalance.EquipmentSlotCount; slot++) { EquipmentItem item = ChiikawaBalance.ItemFromId(save.Equipped[slot]); if (item == null || (int)item.Kind != slot || !owned.Contains(item.Id)) save.Equipped[slot] = null; }
		}
		/// <summary>
		/// Overwrites the save on disk with a fresh record and clears exam and modal flags.
		/// </summary>
		public void ResetProgress() { data = new SaveData(); certificateExamActive = false; certificateExamGrade = 0; certificateExamJob = JobKind.Hunt; ModalOpen = false; IsExam = false; Notice("새로운 하루! 치이카와 Lv.1부터 시작해요."); Save(); }
	}
}
