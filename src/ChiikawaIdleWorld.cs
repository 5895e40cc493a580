/*
 * Runs the overworld idle layer: it spawns eight small monsters near home, walks the player to a
 * job area or toward monsters, and grants rewards through the shared ChiikawaIdleState. Update
 * drives it every frame. It animates creatures, floating text and sparks, then either ticks an
 * active field minigame or works through E-key panels, click attacks, boss fights, active
 * assignments, and finally the idle hunt or job loop once a short manual-input grace period has
 * passed. StartActivity, RunBoss and BeginFieldGame switch the mode, and EndFieldGame restores the
 * camera and restarts the current job. Creature bodies are built from primitives and generated
 * meshes, with materials and meshes cached in dictionaries and destroyed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
namespace ChiikawaAdventure{[DefaultExecutionOrder(100)]public sealed class ChiikawaIdleWorld:MonoBehaviour{public ChiikawaPlayer Player;public static readonly Vector3 HomePosition=Vector3.zero,WeedPosition=new Vector3(-36,0,22),WorkPosition=new Vector3(36,0,22),BossPosition=new Vector3(0,0,48),RestPosition=new Vector3(-24,0,-22);static readonly string[] InteractionPanels={"Weed","Ramen","Boss","Weed","Ramen","Boss","Drink","Weed","Ramen","Boss","Drink"};static readonly Vector3[] InteractionPoints={new Vector3(-14,0,10),new Vector3(14,0,10),new Vector3(4,0,15),new Vector3(-28.6f,0,17),new Vector3(27.2f,0,19.4f),new Vector3(-7,0,37),new Vector3(-17,0,-25),WeedPosition,WorkPosition,BossPosition,RestPosition};ChiikawaFieldHUD fieldHud;Transform fieldFocus,previousCameraTarget;ChiikawaCamera fieldCamera;JobKind fieldCooldownJob;bool fieldCooldownRecorded;float previousDistance,previousPitch,previousYaw;float idleKnowledgeClock;Material creatureOutline;ChiikawaIdleState state;Chiikawa3DCharacter model;Creature target,boss;bool activeAssignment,bossExam;float idleClock,manualGrace,nextBossClick,bossAutoClock;string equipmentSignature;Font font;Transform activityProp;public static ChiikawaIdleWorld Instance{get;private set;}public double BossHealth{get{return boss==null?0:Math.Max(0,boss.Health);}}public double BossMaxHealth{get{return boss==null?0:boss.MaxHealth;}}public bool BossActive{get{return boss!=null&&boss.Alive;}}public int Kills{get;private set;}public float ActivityProgress{get;private set;}public string ActivityLabel{get;private set;}public bool ActiveActivity{get{return activeAssignment;}}public ChiikawaFieldGame FieldGame{get;private set;}public bool FieldGameActive{get{return FieldGame!=null;}}public static ChiikawaIdleWorld Create(ChiikawaPlayer player){var w=new GameObject("Idle World · little daily adventures").AddComponent<ChiikawaIdleWorld>();w.Player=player;return w;}
 /// <summary>
 /// Publishes the static singleton; OnDestroy clears it only while it still points at this
 /// component.
 /// </summary>
 void Awake(){Instance=this;}
 /// <summary>
 /// Disables itself when the idle state or player is missing, so Update never runs without them.
 /// The eight spawn offsets give kinds i%3 = 0,1,2,0,1,2,0,1. A saved Hunt job needs no
 /// StartActivity call because Update falls through to UpdateHunt by default.
 /// </summary>
 void Start(){state=ChiikawaIdleState.Instance;if(Player==null)Player=FindObjectOfType<ChiikawaPlayer>();if(state==null||Player==null){enabled=false;return;}state.Changed+=RefreshAppearance;RefreshAppearance();font=Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");ChiikawaGuideNPC.Create(transform,ChiikawaGuideNPC.HomePosition);Vector3[] p={new Vector3(1.2f,0,2),new Vector3(-4,0,2),new Vector3(5,0,5),new Vector3(-6,0,-3),new Vector3(7,0,-2),new Vector3(-3,0,7),new Vector3(2,0,-6),new Vector3(-7,0,6)};for(int i=0;i<p.Length;i++)creatures.Add(CreateCreature(p[i],i%3,false,0));ActivityLabel="자동 토벌 · 작은 몬스터를 찾아요";if(state.CurrentJob!=JobKind.Hunt)StartActivity(state.CurrentJob); }
 /// <summary>
 /// lastCharacter starts at -1, so the first call always applies the selected character. The
 /// equipment signature joins each slot's item id with "|" and uses an empty id for an empty slot,
 /// e.g. "a||c|" for three slots where the middle one is empty. The model reference is fetched
 /// again after each rebuild so Face and SetAction drive the current child.
 /// </summary>
 void RefreshAppearance(){if(state==null||Player==null)return;if(lastCharacter!=state.SelectedCharacter){lastCharacter=state.SelectedCharacter;Player.SetCharacter(lastCharacter);model=Player.GetComponentInChildren<Chiikawa3DCharacter>();}string signature="";for(int i=0;i<ChiikawaBalance.EquipmentSlotCount;i++){EquipmentItem item=state.Equipped((ItemKind)i);signature+=(item==null?"":item.Id)+"|";}if(signature!=equipmentSignature){equipmentSignature=signature;Player.RefreshEquipment();model=Player.GetComponentInChildren<Chiikawa3DCharacter>();}RefreshFieldHealth(); }
/// <summary>
/// Hits needed to kill a field monster at the current attack: kind 1 takes two, kinds 0 and 2 take
/// three.
/// </summary>
static int FieldHitCount(int kind){return kind==1?2:3;}
 /// <summary>
 /// Field health is max(1, attack) times the hit count, e.g. attack 8 on kind 0 gives 24; 8 is used
 /// when no state exists yet.
 /// </summary>
 double FieldHealth(int kind){return Math.Max(1,state!=null?state.Attack:8)*FieldHitCount(kind);}
 /// <summary>
 /// Rescales living non-boss monsters whenever the player's attack changes, so the hit counts above
 /// stay true after gear or level changes.
 /// </summary>
 void RefreshFieldHealth(){if(state==null)return;double attack=Math.Max(1,state.Attack);
  // lastFieldAttack starts as NaN, and NaN never equals anything, so the first call always goes
  // through the rescale.
  if(attack==lastFieldAttack)return;lastFieldAttack=attack;
  // Keeps each monster's health fraction: at 12/24, a jump to attack 10 gives 30 max and 15
  // health. A zero max counts as full health. Dead monsters are skipped because they get fresh
  // FieldHealth when they respawn.
  foreach(Creature c in creatures){if(c.IsBoss||!c.Alive)continue;double ratio=c.MaxHealth>0?Math.Max(0,Math.Min(1,c.Health/c.MaxHealth)):1;c.MaxHealth=attack*FieldHitCount(c.Kind);c.Health=c.MaxHealth*ratio;}
 }
/// <summary>
/// EndFieldGame clears FieldGame before calling back into StartActivity, so this nested call does
/// not loop. Resetting attackClock to 1 makes the first automatic hit wait one second.
/// </summary>
public void StartActivity(JobKind job,bool active=false){if(FieldGameActive)EndFieldGame(false);if(state==null)state=ChiikawaIdleState.Instance;if(state==null||Player==null)return;CancelBoss();state.CurrentJob=job;activeAssignment=active;target=null;idleClock=0;idleKnowledgeClock=0;attackClock=1;manualGrace=0;ClearProp();
 // An active Hunt is a boss fight and hands off to RunBoss. Active jobs teleport the player, while
 // idle jobs walk there. Only Work and Drink get a prop, and any earlier prop was cleared above.
 if(job==JobKind.Hunt&&active){RunBoss(false);return;}Vector3 destination=Area(job);if(active)PlacePlayer(destination);else Player.MoveTo(destination);ActivityLabel=(active?ChiikawaBalance.JobName(job)+" · 미니게임 진행 중":ChiikawaBalance.JobName(job)+" 지역으로 이동 중");ActivityProgress=0;if(job==JobKind.Work||job==JobKind.Drink)BuildActivityProp(job);}
/// <summary>
/// The label is set after StartActivity because StartActivity writes its own "moving to area" text.
/// </summary>
public void GoHome(){StartActivity(JobKind.Hunt);ActivityLabel="홈으로 돌아가 자동 토벌해요";}
/// <summary>
/// Only Hunt, Weed and Work have minigames. When the cooldown cannot start, the player is parked at
/// the area in idle mode and shown the wait as mm:ss, e.g. 125.2 s rounds up to 126, giving
/// "02:06". Otherwise the job is stored for RecordFieldCooldown, and Hunt spawns a boss first. The
/// game lives on a child object, and any job other than Weed or Work gets the boss minigame.
/// </summary>
public void BeginFieldGame(JobKind job){if(job!=JobKind.Hunt&&job!=JobKind.Weed&&job!=JobKind.Work)return;if(FieldGameActive)EndFieldGame(false);if(state==null)state=ChiikawaIdleState.Instance;if(!state||!Player)return;state.ModalOpen=false;state.EndCertificateExam();if(!state.TryStartActivityCooldown(job)){StartActivity(job,false);PlacePlayer(job==JobKind.Hunt?BossPosition:Area(job));Player.StopAutoMove();ChiikawaCamera walkCamera=Camera.main?Camera.main.GetComponent<ChiikawaCamera>():null;if(walkCamera)walkCamera.SnapToTarget();int wait=(int)Math.Ceiling(state.ActivityCooldownSecondsLeft(job));ChiikawaIdleUI.Instance?.Notice(ChiikawaBalance.JobName(job)+" · 다음 도전까지 "+(wait/60).ToString("00")+":"+(wait%60).ToString("00"));return;}fieldCooldownJob=job;fieldCooldownRecorded=false;if(job==JobKind.Hunt)RunBoss(false);else StartActivity(job,true);GameObject hidden=new GameObject("Map minigame · "+job);hidden.transform.SetParent(transform,false);switch(job){case JobKind.Weed:FieldGame=hidden.AddComponent<ChiikawaWeedFieldGame>();break;case JobKind.Work:FieldGame=hidden.AddComponent<ChiikawaRamenFieldGame>();break;default:FieldGame=hidden.AddComponent<ChiikawaBossFieldGame>();break;}FieldGame.Begin(this,state,Player);Player.StopAutoMove();Player.FieldControlsLocked=!FieldGame.AllowMovement;
 // The camera's target, distance, pitch and yaw are saved for RestoreFieldCamera. The Weed focus
 // sits just ahead of the player and Update keeps moving it. The Hunt focus is pulled 2 units
 // toward -z from the game's focus point. The HUD is created once and reused.
 fieldCamera=Camera.main?Camera.main.GetComponent<ChiikawaCamera>():null;if(fieldCamera){previousCameraTarget=fieldCamera.Target;previousDistance=fieldCamera.Distance;previousPitch=fieldCamera.Pitch;previousYaw=fieldCamera.Yaw;fieldFocus=new GameObject("Minigame camera focus").transform;fieldFocus.SetParent(transform,false);fieldFocus.position=job==JobKind.Weed?Player.transform.position+new Vector3(0,.55f,2):(job==JobKind.Hunt?FieldGame.Focus-Vector3.forward*2:FieldGame.Focus);fieldCamera.Target=fieldFocus;fieldCamera.Distance=FieldGame.ViewDistance;fieldCamera.Pitch=FieldGame.ViewPitch;fieldCamera.Yaw=0;fieldCamera.SnapToTarget();} if(!fieldHud)fieldHud=ChiikawaFieldHUD.Create(this);fieldHud.Show();ActivityLabel=FieldGame.Title; }
/// <summary>
/// FieldGame is nulled before End so FieldGameActive is already false during teardown. The object
/// is deactivated before Destroy so it stops at once rather than at the end of the frame. Both
/// held-button arrays are cleared so no hold carries into the next game.
/// </summary>
public void EndFieldGame(bool returnHome=false){if(!FieldGameActive)return;RecordFieldCooldown();ChiikawaFieldGame game=FieldGame;FieldGame=null;game.End();game.gameObject.SetActive(false);Destroy(game.gameObject);Array.Clear(keyboardFieldHeld,0,4);Array.Clear(pointerFieldHeld,0,4);if(Player)Player.FieldControlsLocked=false;
 if(fieldHud)fieldHud.Hide();
 // Returns to an idle activity, home Hunt or the same job. StartActivity's CancelBoss removes any
 // boss the minigame used.
 RestoreFieldCamera();StartActivity(returnHome?JobKind.Hunt:state.CurrentJob);
 }
/// <summary>
/// The flag makes each game finish its cooldown at most once, whether Update sees Finished first or
/// EndFieldGame runs.
/// </summary>
void RecordFieldCooldown(){if(fieldCooldownRecorded||!state)return;fieldCooldownRecorded=true;state.FinishActivityCooldown(fieldCooldownJob);}
/// <summary>
/// Falls back to following the player when the saved camera target no longer exists.
/// </summary>
void RestoreFieldCamera(){if(fieldCamera){fieldCamera.Target=previousCameraTarget?previousCameraTarget:(Player?Player.transform:null);fieldCamera.Distance=previousDistance;fieldCamera.Pitch=previousPitch;fieldCamera.Yaw=previousYaw;fieldCamera.SnapToTarget();}if(fieldFocus)Destroy(fieldFocus.gameObject);fieldFocus=null;fieldCamera=null;}
/// <summary>
/// Non-finite values are ignored, and health is clamped to at least 1 and applied to both current
/// and max.
/// </summary>
public void ConfigureFieldBoss(double health){if(boss==null||!ChiikawaBalance.IsFinite(health))return;boss.MaxHealth=boss.Health=Math.Max(1,health);}
/// <summary>
/// Shares the 0.35 s nextBossClick throttle with mouse clicks and reports whether the hit landed.
/// </summary>
public bool HitFieldBoss(double damage){if(!FieldGameActive||!BossActive||!ChiikawaBalance.IsFinite(damage)||damage<=0||Time.time<nextBossClick)return false;nextBossClick=Time.time+.35f;Face(boss.Position);SetAction("attack",.4f);Damage(boss,damage);return true;}
/// <summary>
/// Exam boss health is ExamAttack × (10 + (5 − grade)), so grade 5 takes 10× and grade 1 takes 14×.
/// A normal boss has 180 + level^1.25 × 20, e.g. level 16 gives 180 + 32 × 20 = 820. The boss
/// spawns at z=53 with the player at z=48, and the first auto hit comes after one second.
/// </summary>
public void RunBoss(bool exam=false,int grade=5){if(state==null)state=ChiikawaIdleState.Instance;if(state==null||Player==null)return;CancelBoss();ClearProp();state.CurrentJob=JobKind.Hunt;activeAssignment=true;bossExam=exam;double health=exam?ChiikawaBalance.ExamAttack(JobKind.Hunt,grade)*(10+(5-grade)):(180+Math.Pow(state.Level,1.25)*20);boss=CreateCreature(new Vector3(0,0,53),3,true,health);PlacePlayer(BossPosition);Player.StopAutoMove();Face(boss.Position);bossAutoClock=1;nextBossClick=0;ActivityProgress=0;ActivityLabel=exam?"토벌 "+grade+"급 · 자격증 보스 시험":"보스 토벌 · 클릭해서 추가 공격해요";SetAction("attack",.45f);}
public void BossAttack(){HitBoss();}
 /// <summary>
 /// Click damage uses the player's attack and the same 0.35 s throttle as HitFieldBoss.
 /// </summary>
 public void HitBoss(){if(!BossActive||state==null||Time.time<nextBossClick)return;nextBossClick=Time.time+.35f;Face(boss.Position);SetAction("attack",.4f);Damage(boss,state.Attack);}
/// <summary>
/// Cancelling also drops the active assignment and progress. In Area, Hunt and any unlisted job map
/// to HomePosition.
/// </summary>
public void CancelBoss(){if(boss!=null&&boss.Root!=null)Destroy(boss.Root.gameObject);boss=null;bossExam=false;activeAssignment=false;ActivityProgress=0;}public static Vector3 Area(JobKind job){return job==JobKind.Weed?WeedPosition:(job==JobKind.Work?WorkPosition:(job==JobKind.Drink?RestPosition:HomePosition));}
 /// <summary>
 /// Field health is rechecked every frame, so attack changes apply without an event. dt is capped
 /// at 0.08 so a long frame cannot push timers far ahead, and a zero dt, as when paused, stops
 /// everything. A minigame only ticks while no modal is open, yet creatures keep animating. The
 /// later branches are checked in order, and each returns early: exam lockout, boss, active
 /// assignment animation, manual-input grace of 2 s that also restarts idleClock, then the idle
 /// hunt or job loop.
 /// </summary>
 void Update(){if(state==null||Player==null)return;RefreshFieldHealth();float dt=Mathf.Min(Time.deltaTime,.08f);if(dt<=0)return;AnimateCreatures(dt);AnimateLabels(dt);AnimateSparks(dt);if(FieldGameActive){if(!state.ModalOpen){ReadFieldInput();FieldGame.Tick(dt);if(FieldGame.Finished)RecordFieldCooldown();if(FieldGame is ChiikawaWeedFieldGame&&fieldFocus)fieldFocus.position=Player.transform.position+new Vector3(0,.55f,2);Player.FieldControlsLocked=FieldGame.Finished||!FieldGame.AllowMovement;ActivityLabel=FieldGame.Title+" · "+FieldGame.Status;ActivityProgress=FieldGame.Progress;}return;}if(TryInteraction())return;TryClickAttack();if(state.IsExam&&(!BossActive||!bossExam)){Player.StopAutoMove();return;}if(BossActive){UpdateBoss(dt);return;}if(activeAssignment){if(!Player.ManualInputActive)switch(state.CurrentJob){case JobKind.Hunt:break;case JobKind.Weed:SetAction("weed",.3f);break;case JobKind.Work:SetAction("work",.3f);break;case JobKind.Drink:SetAction("rest",.3f);break;}return;}if(Player.ManualInputActive){manualGrace=2;idleClock=0;return;}manualGrace-=dt;if(manualGrace>0){ActivityLabel="자유 산책 · 잠시 후 자동 활동을 이어가요";return;}if(state.CurrentJob==JobKind.Hunt)UpdateHunt(dt);else UpdateJob(dt);}
 /// <summary>
 /// Keys 1–4 map to action slots, bounded by both the game's label count and the four keys. Hold
 /// actions forward press and release, and the rest fire once on press when CanAct allows.
 /// </summary>
 void ReadFieldInput(){Keyboard keyboard=Keyboard.current;if(keyboard==null||!FieldGame||FieldGame.Finished)return;var keys=new[] {keyboard.digit1Key,keyboard.digit2Key,keyboard.digit3Key,keyboard.digit4Key};for(int i=0;i<FieldGame.ActionLabels.Length&&i<keys.Length;i++){if(FieldGame.UsesHold(i)){if(keys[i].wasPressedThisFrame)HoldFieldAction(i,true,false);else if(keys[i].wasReleasedThisFrame)HoldFieldAction(i,false,false);}else if(keys[i].wasPressedThisFrame&&FieldGame.CanAct(i))FieldGame.Act(i);}}
 /// <summary>
 /// The uint cast rejects negative and ≥4 indices in one comparison. Keyboard and pointer holds are
 /// stored apart and OR-ed, so releasing one source does not cancel a hold from the other.
 /// </summary>
 public void HoldFieldAction(int index,bool held,bool pointer=true){if((uint)index>=4u||!FieldGame)return;(pointer?pointerFieldHeld:keyboardFieldHeld)[index]=held;FieldGame.SetHeld(index,pointerFieldHeld[index]||keyboardFieldHeld[index]);}
 /// <summary>
 /// Picks the closest interaction point within 6 planar units. Because the comparison is &lt;=, a
 /// later index wins a tie. InteractionPanels is read by the same index, so both arrays must keep
 /// matching order and length.
 /// </summary>
 bool TryInteraction(){if(state.ModalOpen||state.IsExam||Keyboard.current==null||!Keyboard.current.eKey.wasPressedThisFrame)return false;var ui=ChiikawaIdleUI.Instance;if(ui==null)return false;int best=-1;float bestDistance=6f;for(int i=0;i<InteractionPoints.Length;i++){float d=PlanarDistance(Player.transform.position,InteractionPoints[i]);if(d<=bestDistance){bestDistance=d;best=i;}}if(best<0)return false;Player.StopAutoMove();ui.OpenPanel(InteractionPanels[best]);return true;}
 /// <summary>
 /// Clicks over UI elements are ignored. Outside a boss fight, clicks only attack during Hunt. The
 /// current target is kept when it is alive and within 3 units, or else the nearest monster is
 /// taken. The swing animation plays even when nothing is in reach.
 /// </summary>
 void TryClickAttack(){if(state.ModalOpen||state.IsExam||Mouse.current==null||!Mouse.current.leftButton.wasPressedThisFrame)return;if(UnityEngine.EventSystems.EventSystem.current!=null&&UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())return;if(BossActive){HitBoss();return;}if(state.CurrentJob!=JobKind.Hunt||Time.time<nextBossClick)return;nextBossClick=Time.time+.35f;Creature clicked=target;if(clicked==null||!clicked.Alive||PlanarDistance(Player.transform.position,clicked.Position)>3)clicked=NearestCreature();SetAction("attack",.4f);if(clicked==null||PlanarDistance(Player.transform.position,clicked.Position)>3)return;Face(clicked.Position);Damage(clicked,state.Attack);}
 /// <summary>
 /// The player walks to a point 1.25 units from the target on the side facing the player and starts
 /// attacking once within 1.65. Walking resets attackClock to 1. Adding 1 instead of setting it
 /// keeps any leftover time, so hits stay one second apart.
 /// </summary>
 void UpdateHunt(float dt){if(target==null||!target.Alive)target=NearestCreature();if(target==null){ActivityLabel="새로운 작은 몬스터를 기다려요";ActivityProgress=0;return;}if(PlanarDistance(Player.transform.position,target.Position)>1.65f){Vector3 standing=target.Position+(Player.transform.position-target.Position).normalized*1.25f;standing.y=.03f;Player.MoveTo(standing);ActivityLabel="자동 토벌 · 작은 몬스터에게 다가가요";ActivityProgress=0;attackClock=1;return;}Player.StopAutoMove();Face(target.Position);attackClock-=dt;ActivityProgress=Mathf.Clamp01(1-attackClock);ActivityLabel="자동 토벌 · 클릭하면 추가 공격해요";if(attackClock<=0){attackClock+=1;SetAction("attack",.55f);Damage(target,state.Attack);}}
 /// <summary>
 /// The player counts as arrived within 3.2 units. Progress fills over 3 s, and subtracting 3 keeps
 /// the remainder for the next reward. Each job faces a different offset from the area center.
 /// </summary>
 void UpdateJob(float dt){Vector3 area=Area(state.CurrentJob);if(PlanarDistance(Player.transform.position,area)>3.2f){Player.MoveTo(area);ActivityLabel=ChiikawaBalance.JobName(state.CurrentJob)+" 지역으로 이동 중";ActivityProgress=0;return;}Player.StopAutoMove();idleClock+=dt;ActivityProgress=Mathf.Clamp01(idleClock/3);ActivityLabel=state.CurrentJob==JobKind.Drink?"자동 휴식 · 12초마다 지식":(state.CurrentJob==JobKind.Work?"자동 알바 · 돈/경험치 3초 · 지식 12초":"자동 제초 · 3초마다 보상");switch(state.CurrentJob){case JobKind.Weed:SetAction("weed",.3f);Face(area+Vector3.forward*2);break;case JobKind.Work:SetAction("work",.3f);Face(area+Vector3.forward*3);break;case JobKind.Drink:SetAction("rest",.3f);Face(area-Vector3.forward);break;}if(idleClock<3)return;idleClock-=3;Reward(state.CurrentJob,false,Player.transform.position);Burst(Player.transform.position+Vector3.up*.6f,state.CurrentJob==JobKind.Weed?"leaf":"gold");}
 /// <summary>
 /// Progress is the fraction of boss health lost. Manual movement pauses auto play, and exam bosses
 /// are never approached or hit automatically, so only clicks damage them. Normal bosses are
 /// approached to 4.8 units on the -z side when farther than 5.6, then hit once per second.
 /// </summary>
 void UpdateBoss(float dt){if(boss==null||!boss.Alive)return;ActivityProgress=1-(float)(boss.Health/boss.MaxHealth);if(Player.ManualInputActive){manualGrace=1.5f;return;}if(PlanarDistance(Player.transform.position,boss.Position)>5.6f){if(!bossExam)Player.MoveTo(boss.Position-Vector3.forward*4.8f);return;}Player.StopAutoMove();Face(boss.Position);if(bossExam)return;bossAutoClock-=dt;if(bossAutoClock<=0){bossAutoClock=1;SetAction("attack",.55f);Damage(boss,state.Attack);}}
 /// <summary>
 /// Every hit deals at least 1. A non-boss left below a millionth of its max is set to zero so tiny
 /// leftovers cannot keep it alive. On death, normal monsters get a 5 s respawn, count a kill and
 /// pay idle Hunt rewards. AnimateCreature never revives a boss, which stays dead until CancelBoss.
 /// A boss kill pays the active reward and sends the player home only outside exams and minigames.
 /// </summary>
 void Damage(Creature creature,double amount){if(creature==null||!creature.Alive)return;creature.Health=Math.Max(0,creature.Health-Math.Max(1,amount));creature.HitFlash=.28f;if(!creature.IsBoss&&creature.Health<=creature.MaxHealth*.000001)creature.Health=0;FloatText(creature.Position+Vector3.up*(creature.IsBoss?4.1f:1.5f),"-"+Number(amount),new Color(.85f,.33f,.32f));Burst(creature.Position+Vector3.up*(creature.IsBoss?2.4f:.7f),creature.IsBoss?"pink":"gold");if(creature.Alive)return;creature.Respawn=creature.IsBoss?2:5;if(creature.Bar!=null)creature.Bar.gameObject.SetActive(false);if(creature.IsBoss){SetAction("cheer",1.2f);ActivityLabel=bossExam?"시험 보스를 쓰러뜨렸어요!":"보스 토벌 성공! 추가 보상을 받았어요";ActivityProgress=1;if(!bossExam&&!FieldGameActive){Reward(JobKind.Hunt,true,creature.Position);activeAssignment=false;target=null;Player.MoveTo(HomePosition);}}else{Kills++;Reward(JobKind.Hunt,false,creature.Position);target=null;}}
 /// <summary>
 /// Idle Work and Drink add 3 to a shared clock per reward and pay knowledge only when it reaches
 /// 12, so knowledge comes on every fourth reward. StartActivity resets that clock. The floating
 /// text shows the CalculateReward amounts, and each line appears only when its base amount is
 /// positive.
 /// </summary>
 void Reward(JobKind job,bool active,Vector3 at){double gold,exp,knowledge;if(active)ChiikawaBalance.ActiveRewards(job,out gold,out exp,out knowledge);else ChiikawaBalance.IdleRewards(job,out gold,out exp,out knowledge);
  // Work and Drink pay knowledge at a slower idle cadence than their coins/EXP.
  if(!active&&(job==JobKind.Work||job==JobKind.Drink)){idleKnowledgeClock+=3;if(idleKnowledgeClock>=12)idleKnowledgeClock-=12;else knowledge=0;}double actualGold=state.CalculateReward(job,gold),actualExp=state.CalculateReward(job,exp),actualKnowledge=state.CalculateReward(job,knowledge);state.AddRewards(job,gold,exp,knowledge,active);string result="";if(gold>0)result+="+"+Number(actualGold)+" COIN  ";if(exp>0)result+="+"+Number(actualExp)+" EXP";if(knowledge>0)result+=(result.Length>0?"\n":"")+"+"+Number(actualKnowledge)+" KNOWLEDGE";FloatText(at+Vector3.up*2.3f,result,new Color(.32f,.57f,.39f));}
 /// <summary>
 /// Compares squared 3D distances, so height differences count here, unlike PlanarDistance.
 /// </summary>
 Creature NearestCreature(){Creature best=null;float bestSqr=float.MaxValue;foreach(Creature creature in creatures){if(!creature.Alive)continue;float d=(creature.Position-Player.transform.position).sqrMagnitude;if(d<bestSqr){bestSqr=d;best=creature;}}return best;}
 /// <summary>
 /// Bosses are always kind 2. Non-boss kinds wrap into 0–2, and their passed health is replaced by
 /// FieldHealth. A random phase of 0 to about 2π keeps the monsters from bobbing in sync.
 /// </summary>
 Creature CreateCreature(Vector3 position,int kind,bool isBoss,double health){kind=isBoss?2:kind%3;if(!isBoss)health=FieldHealth(kind);var c=new Creature{Position=position,Kind=kind,IsBoss=isBoss,MaxHealth=health,Health=health,Phase=UnityEngine.Random.value*6.28f};string[] names={"Green striped feeler bug","Tiny yellow oval friend","Wooden bowl horn monster"};
  // Root holds the spawn position, while Body is the child that AnimateCreature bobs, squashes,
  // shrinks and turns.
  c.Root=new GameObject((isBoss?"Boss · ":"Monster · ")+names[kind]).transform;c.Root.SetParent(transform);c.Root.position=position;c.Body=new GameObject("Soft animated mesh body").transform;c.Body.SetParent(c.Root,false);
  // The 2.5× boss scale also enlarges the health bar, which is a child of the same root.
  if(kind==0)BuildStripedBug(c.Body);else if(kind==1)BuildTinyYellow(c.Body);else BuildWoodenBowl(c.Body,isBoss);if(isBoss)c.Root.localScale=Vector3.one*2.5f;c.Bar=new GameObject("Floating health bar").transform;c.Bar.SetParent(c.Root,false);
  // The bar height follows each kind's model height. Fill is the cube that AnimateCreature resizes
  // to show remaining health.
  c.Bar.localPosition=new Vector3(0,kind==1?1.03f:(kind==0?2.17f:2.14f),0);Cube(c.Bar,"Health bar border",Vector3.zero,new Vector3(1.25f,.13f,.05f),"ink");c.Fill=Cube(c.Bar,"Health",new Vector3(0,0,-.04f),new Vector3(1.16f,.075f,.04f),isBoss?"coral":"leaf").transform;return c;}
/// <summary>
/// Each stripe is shrunk to fit the abdomen ellipsoid (center .34, half-height .325). At y=.18:
/// (−.16/.325)² ≈ .242, so r ≈ .871 and the radii are about .588 by .444.
/// </summary>
void BuildStripedBug(Transform parent){Sphere(parent,"Green oval abdomen",new Vector3(0,.34f,-.05f),new Vector3(1.35f,.65f,1.02f),"buggreen");
 // ellipsoid-following stripes
 foreach(float y in new[]{.18f,.33f,.49f}){float r=Mathf.Sqrt(1-Mathf.Pow((y-.34f)/.325f,2));Ring(parent,"Dark green horizontal stripe",new Vector3(0,y,-.05f),.675f*r,.51f*r,.025f,"darkgreen");} 
 Sphere(parent,"Round white face",new Vector3(0,.95f,.17f),new Vector3(1.03f,1.02f,.82f),"white");
 Sphere(parent,"Round green forehead mark",new Vector3(-.25f,1.25f,.43f),new Vector3(.46f,.46f,.24f),"buggreen");Sphere(parent,"Forehead inner green crescent",new Vector3(-.275f,1.275f,.545f),new Vector3(.3f,.3f,.025f),"leaflight",false);
 // long feeler antennae with small tips
 Curve(parent,new Vector3(-.36f,1.3f,.05f),new Vector3(-.8f,1.46f,.02f),new Vector3(-.79f,1.93f,.03f),new Vector3(-.53f,1.91f,.06f),.027f,"ink");
 Curve(parent,new Vector3(.18f,1.37f,0),new Vector3(.03f,1.98f,0),new Vector3(.67f,2.03f,.04f),new Vector3(.57f,1.82f,.09f),.027f,"ink");Sphere(parent,"Left antenna tip",new Vector3(-.53f,1.91f,.06f),new Vector3(.1f,.12f,.09f),"ink",false);Sphere(parent,"Right antenna tip",new Vector3(.57f,1.82f,.09f),new Vector3(.1f,.12f,.09f),"ink",false);
 // s runs -1 then 1 to mirror the legs and feet on both sides.
 TinyFace(parent,new Vector3(0,.88f,.576f),.15f,.082f,false);for(int s=-1;s<=1;s+=2){Curve(parent,new Vector3(s*.3f,.17f,.12f),new Vector3(s*.34f,.04f,.27f),new Vector3(s*.58f,.035f,.33f),new Vector3(s*.67f,.08f,.32f),.023f,"ink");Sphere(parent,"Small front foot",new Vector3(s*.66f,.077f,.32f),new Vector3(.13f,.065f,.12f),"ink",false);}}
void BuildTinyYellow(Transform parent){Sphere(parent,"Tiny yellow oval body",new Vector3(0,.28f,0),new Vector3(.8f,.49f,.6f),"yellowsoft");
 // the head sits raised above the larger body
 Sphere(parent,"Small white head above yellow body",new Vector3(.075f,.61f,.025f),new Vector3(.32f,.34f,.28f),"white");
 // The loop mirrors ears, arms, mittens, legs and feet across x using s = -1 and 1.
 for(int s=-1;s<=1;s+=2){Sphere(parent,"Small cream ear",new Vector3(.075f+s*.092f,.767f,.02f),new Vector3(.065f,.11f,.075f),"cream");Rod(parent,new Vector3(s*.36f,.29f,.03f),new Vector3(s*.46f,.2f,.09f),.012f,"ink");Sphere(parent,"Tiny mitten",new Vector3(s*.46f,.2f,.09f),new Vector3(.065f,.06f,.055f),"cream");Rod(parent,new Vector3(s*.17f,.065f,.04f),new Vector3(s*.21f,.025f,.12f),.012f,"ink");Sphere(parent,"Tiny foot",new Vector3(s*.21f,.025f,.12f),new Vector3(.09f,.04f,.1f),"cream");}TinyFace(parent,new Vector3(.075f,.61f,.168f),.052f,.029f,false);}
/// <summary>
/// Lathe reads each profile point as (height, radius). The points rise along the outer wall to the
/// rim and come back down the inside, which gives the bowl its hollow wall.
/// </summary>
void BuildWoodenBowl(Transform parent,bool isBoss){Vector2[] profile={new Vector2(.25f,.28f),new Vector2(.29f,.36f),new Vector2(.39f,.48f),new Vector2(.53f,.61f),new Vector2(.68f,.72f),new Vector2(.83f,.82f),new Vector2(.96f,.88f),new Vector2(1.02f,.88f),new Vector2(1.02f,.76f),new Vector2(.93f,.75f),new Vector2(.79f,.68f),new Vector2(.64f,.56f),new Vector2(.49f,.43f),new Vector2(.37f,.28f),new Vector2(.35f,0)};Lathe(parent,"Hollow wooden bowl",profile,isBoss?"goldwood":"bowlwood");Ring(parent,"Thick wooden upper rim",new Vector3(0,1.005f,0),.875f,.875f,.045f,"darkwood");
 // three darker curved wood bands that follow the bowl profile instead of spiraling
 Ring(parent,"Wood grain lower ring",new Vector3(0,.395f,0),.49f,.49f,.026f,"darkwood");Ring(parent,"Wood grain middle ring",new Vector3(0,.56f,0),.635f,.635f,.027f,"darkwood");Ring(parent,"Wood grain upper ring",new Vector3(0,.75f,0),.773f,.773f,.027f,"darkwood");
 // the head is positioned inside/above the bowl mouth and remains clearly visible
 Sphere(parent,"Little white head peeking from bowl",new Vector3(0,1.24f,-.015f),new Vector3(.49f,.55f,.41f),"white");
 TinyFace(parent,new Vector3(0,1.235f,.198f),.083f,.045f,isBoss);
 // a little cap sits slightly above the pale head
 Sphere(parent,"Golden little head cap",new Vector3(0,1.49f,-.02f),new Vector3(.53f,.13f,.45f),"bowlwood");Ring(parent,"Cap dark band",new Vector3(0,1.49f,-.02f),.255f,.21f,.017f,"darkwood");
 // Mirrored per side: a curved horn with a tip, a two-segment arm, a mitten with three fanned
 // finger rods, a leg and a foot.
 for(int s=-1;s<=1;s+=2){Curve(parent,new Vector3(s*.36f,1.12f,-.25f),new Vector3(s*.56f,1.25f,-.23f),new Vector3(s*.53f,1.69f,-.2f),new Vector3(s*.68f,1.86f,-.17f),.055f,"cream");Sphere(parent,"Rounded horn tip",new Vector3(s*.68f,1.86f,-.17f),new Vector3(.1f,.11f,.1f),"cream");Rod(parent,new Vector3(s*.79f,.8f,.04f),new Vector3(s*1.08f,.71f,.08f),.02f,"wood");Rod(parent,new Vector3(s*1.08f,.71f,.08f),new Vector3(s*1.19f,.61f,.13f),.019f,"wood");Sphere(parent,"Small white mitten",new Vector3(s*1.2f,.61f,.13f),new Vector3(.12f,.1f,.105f),"cream");for(int f=0;f<3;f++)Rod(parent,new Vector3(s*1.21f,.62f,.13f),new Vector3(s*(1.29f+f*.015f),.65f-f*.045f,.13f),.013f,"cream");Rod(parent,new Vector3(s*.32f,.29f,.03f),new Vector3(s*.42f,.08f,.13f),.024f,"wood");Sphere(parent,"Small white foot",new Vector3(s*.46f,.065f,.2f),new Vector3(.23f,.12f,.24f),"cream");}
 // This loop runs s = -1, 0, 1, giving three insignia across the front of a boss.
 if(isBoss)for(int s=-1;s<=1;s++)Sphere(parent,"Boss rim insignia",new Vector3(s*.25f,.85f,.85f),new Vector3(.11f,.11f,.035f),"gold",false);}
/// <summary>
/// Sparkles are added only when eyeSize exceeds .04, so the tiny yellow creature (.029) has none.
/// determined adds a slanted brow over each eye.
/// </summary>
void TinyFace(Transform parent,Vector3 center,float spacing,float eyeSize,bool determined){foreach(int s in new[]{-1,1}){Vector3 eye=center+new Vector3(s*spacing,0,0);Sphere(parent,"Small ink eye",eye,new Vector3(eyeSize,eyeSize*1.15f,eyeSize*.4f),"ink",false);if(eyeSize>.04f)Sphere(parent,"Tiny eye sparkle",eye+new Vector3(-eyeSize*.16f,eyeSize*.22f,eyeSize*.22f),Vector3.one*eyeSize*.23f,"white",false);if(determined)Rod(parent,eye+new Vector3(-s*eyeSize*.4f,eyeSize*.8f,.005f),eye+new Vector3(s*eyeSize*.5f,eyeSize*1.05f,.005f),eyeSize*.1f,"ink");}
 // subtle downward arc mouth, perfectly centered below the eyes
 Vector3 mouth=center+new Vector3(0,-eyeSize*1.13f,.008f);float half=eyeSize*.52f;Curve(parent,mouth+new Vector3(-half,.012f,0),mouth+new Vector3(-half,-.025f,0),mouth+new Vector3(0,-.025f,0),mouth,.009f,"ink");Curve(parent,mouth,mouth+new Vector3(0,-.025f,0),mouth+new Vector3(half,-.025f,0),mouth+new Vector3(half,.012f,0),.009f,"ink");}
/// <summary>
/// Samples a cubic Bézier at 12 steps and joins consecutive points with rods, drawing 12 straight
/// segments.
/// </summary>
void Curve(Transform parent,Vector3 a,Vector3 b,Vector3 c,Vector3 d,float radius,string material){Vector3 last=a;for(int i=1;i<=12;i++){float t=i/12f,inv=1-t;Vector3 point=inv*inv*inv*a+3*inv*inv*t*b+3*inv*t*t*c+t*t*t*d;Rod(parent,last,point,radius,material);last=point;}}
/// <summary>
/// Each profile row has 49 vertices, with the seam repeated at s=48, so the vertex at (y, s) is n =
/// y×49 + s. Every quad to the next row becomes two triangles, and the last row and seam column
/// start none. The 15-point bowl profile gives 735 vertices.
/// </summary>
void Lathe(Transform parent,string name,Vector2[] profile,string material){var verts=new List<Vector3>();var tris=new List<int>();for(int y=0;y<profile.Length;y++)for(int s=0;s<=48;s++){float a=s*Mathf.PI*2/48;verts.Add(new Vector3(Mathf.Cos(a)*profile[y].y,profile[y].x,Mathf.Sin(a)*profile[y].y));if(y!=profile.Length-1&&s!=48){int n=y*49+s;tris.AddRange(new[]{n,n+49,n+1,n+1,n+49,n+50});}}CreateMeshObject(parent,name,verts,tris,material,true);}
/// <summary>
/// Builds a torus on a 41×9 grid (seams repeated), indexed n = a×9 + t. Different X and Z radii let
/// it follow oval shapes.
/// </summary>
void Ring(Transform parent,string name,Vector3 center,float radiusX,float radiusZ,float tube,string material){var verts=new List<Vector3>();var tris=new List<int>();for(int a=0;a<=40;a++)for(int t=0;t<=8;t++){float an=a*Mathf.PI*2/40,tn=t*Mathf.PI*2/8;verts.Add(center+new Vector3(Mathf.Cos(an)*(radiusX+Mathf.Cos(tn)*tube),Mathf.Sin(tn)*tube,Mathf.Sin(an)*(radiusZ+Mathf.Cos(tn)*tube)));if(a!=40&&t!=8){int n=a*9+t;tris.AddRange(new[]{n,n+1,n+9,n+1,n+10,n+9});}}CreateMeshObject(parent,name,verts,tris,material,false);}
/// <summary>
/// The cache key is the name, the vertex count, and the first and middle vertices to three
/// decimals, so repeated identical shapes share one Mesh. Each new mesh is also kept in
/// creatureMeshes so OnDestroy can free it.
/// </summary>
void CreateMeshObject(Transform parent,string name,List<Vector3> vertices,List<int> triangles,string material,bool contour=true){string key=name+"|"+vertices.Count+"|"+vertices[0].ToString("F3")+"|"+vertices[vertices.Count/2].ToString("F3");if(!creatureMeshCache.TryGetValue(key,out Mesh mesh)){mesh=new Mesh{name=name};mesh.SetVertices(vertices);mesh.SetTriangles(triangles,0);mesh.RecalculateNormals();mesh.RecalculateBounds();creatureMeshes.Add(mesh);creatureMeshCache.Add(key,mesh);}var go=new GameObject(name);go.transform.SetParent(parent,false);go.AddComponent<MeshFilter>().sharedMesh=mesh;go.AddComponent<MeshRenderer>().sharedMaterial=Mat(material);if(contour)AddCreatureOutline(go);}
 /// <summary>
 /// The boss is held outside the creatures list, so it is animated separately.
 /// </summary>
 void AnimateCreatures(float dt){foreach(Creature c in creatures)AnimateCreature(c,dt);if(boss!=null)AnimateCreature(boss,dt);}
 /// <summary>
 /// A dead creature shrinks toward 0.01. A non-boss revives at its spawn point with fresh
 /// FieldHealth once its timer runs out. A living one bobs, shakes while HitFlash lasts, and turns
 /// toward a player within 10 units. The 1−exp(−3dt) blend keeps turn speed steady across frame
 /// rates. The fill keeps its left edge fixed: ratio .5 gives width .58 at x −.29, with the left
 /// edge at −.58. The bar always faces the camera.
 /// </summary>
 void AnimateCreature(Creature c,float dt){if(c.Root==null)return;if(!c.Alive){c.Respawn-=dt;c.Body.localScale=Vector3.Lerp(c.Body.localScale,Vector3.one*.01f,dt*8);if(c.Respawn<=0&&!c.IsBoss){c.MaxHealth=FieldHealth(c.Kind);c.Health=c.MaxHealth;c.Body.localScale=Vector3.one;c.Bar.gameObject.SetActive(true);c.Root.position=c.Position;}return;}c.HitFlash=Mathf.Max(0,c.HitFlash-dt);float pulse=Time.time*2.4f+c.Phase;c.Body.localPosition=Vector3.up*(Mathf.Sin(pulse)*.035f+(c.HitFlash>0?Mathf.Sin(c.HitFlash*40)*.09f:0));c.Body.localScale=new Vector3(1+Mathf.Sin(pulse)*.018f,1-Mathf.Sin(pulse)*.018f,1+Mathf.Sin(pulse)*.018f);if(Player!=null){Vector3 toPlayer=Player.transform.position-c.Position;toPlayer.y=0;if(toPlayer.sqrMagnitude<100&&toPlayer.sqrMagnitude>.01f)c.Body.rotation=Quaternion.Slerp(c.Body.rotation,Quaternion.LookRotation(toPlayer),1-Mathf.Exp(-dt*3));}if(c.Fill!=null){float ratio=Mathf.Clamp01((float)(c.Health/c.MaxHealth));c.Fill.localScale=new Vector3(1.16f*ratio,.075f,.04f);c.Fill.localPosition=new Vector3((ratio-1)*.58f,0,-.04f);}if(Camera.main!=null&&c.Bar!=null)c.Bar.rotation=Camera.main.transform.rotation;}
 /// <summary>
 /// No new text is made once more than 35 labels exist, which caps the number of text objects
 /// during fast combat.
 /// </summary>
 void FloatText(Vector3 position,string text,Color color){if(labels.Count>35)return;GameObject go=new GameObject("Reward / damage · "+text);go.transform.SetParent(transform);go.transform.position=position;TextMesh tm=go.AddComponent<TextMesh>();tm.text=text;tm.font=font;tm.fontSize=52;tm.characterSize=.055f;tm.anchor=TextAnchor.MiddleCenter;tm.alignment=TextAlignment.Center;tm.color=color;go.GetComponent<MeshRenderer>().sharedMaterial=font.material;labels.Add(new FloatingLabel{Root=go.transform,Text=tm,Position=position});}
 /// <summary>
 /// Runs backwards so RemoveAt does not skip entries. A label rises 0.7 units per second, fades
 /// between ages 0.9 and 1.6, and is destroyed after 1.6 s.
 /// </summary>
 void AnimateLabels(float dt){Camera main=Camera.main;for(int i=labels.Count-1;i>=0;i--){FloatingLabel l=labels[i];l.Age+=dt;if(l.Age>1.6f){if(l.Root!=null)Destroy(l.Root.gameObject);labels.RemoveAt(i);continue;}l.Root.position=l.Position+Vector3.up*(l.Age*.7f);if(main!=null)l.Root.rotation=main.transform.rotation;Color c=l.Text.color;c.a=1-Mathf.InverseLerp(.9f,1.6f,l.Age);l.Text.color=c;}}
 /// <summary>
 /// The cap is checked before six sparks are added, so the list can hold up to 76. Vertical speed
 /// is made positive and raised by 0.5 so sparks always start upward.
 /// </summary>
 void Burst(Vector3 position,string material){if(sparks.Count>70)return;for(int i=0;i<6;i++){GameObject go=Sphere(transform,"Little sparkle",position,Vector3.one*UnityEngine.Random.Range(.06f,.15f),material,false);Vector3 v=UnityEngine.Random.onUnitSphere*1.1f;v.y=Mathf.Abs(v.y)+.5f;sparks.Add(new Spark{Root=go.transform,Velocity=v});}}
 /// <summary>
 /// Gravity of 3 units/s² bends each spark down while its scale shrinks linearly to zero over 0.55
 /// s.
 /// </summary>
 void AnimateSparks(float dt){for(int i=sparks.Count-1;i>=0;i--){Spark s=sparks[i];s.Age+=dt;if(s.Age>.55f){if(s.Root!=null)Destroy(s.Root.gameObject);sparks.RemoveAt(i);continue;}s.Velocity+=Vector3.down*(dt*3);s.Root.position+=s.Velocity*dt;s.Root.localScale=Vector3.one*(.12f*(1-s.Age/.55f));}}
 /// <summary>
 /// Only Work and Drink reach here, so the else branch builds the Drink cup. The prop root is
 /// parented to this object and removed by ClearProp.
 /// </summary>
 void BuildActivityProp(JobKind job){activityProp=new GameObject("Daily work tools").transform;activityProp.SetParent(transform);Vector3 center=Area(job);if(job==JobKind.Work){Sphere(activityProp,"Ramen serving bowl",center+new Vector3(0,1.1f,1.2f),new Vector3(.8f,.4f,.8f),"coral");Sphere(activityProp,"Noodles",center+new Vector3(0,1.24f,1.2f),new Vector3(.68f,.07f,.68f),"gold");}else{GameObject cup=GameObject.CreatePrimitive(PrimitiveType.Cylinder);cup.name="Resting cup";cup.transform.SetParent(activityProp,false);cup.transform.position=center+new Vector3(.6f,.7f,-.3f);cup.transform.localScale=new Vector3(.22f,.18f,.22f);cup.GetComponent<Renderer>().sharedMaterial=Mat("cream");RemoveCollider(cup);}}
 void ClearProp(){if(activityProp!=null)Destroy(activityProp.gameObject);activityProp=null;}
 /// <summary>
 /// The CharacterController is disabled around the position write, because Unity's enabled
 /// controller can overwrite a direct transform move. It is turned back on only if it was on
 /// before.
 /// </summary>
 void PlacePlayer(Vector3 destination){Player.StopAutoMove();CharacterController cc=Player.GetComponent<CharacterController>();bool wasEnabled=cc!=null&&cc.enabled;if(wasEnabled)cc.enabled=false;Player.transform.position=destination+Vector3.up*.05f;if(wasEnabled)cc.enabled=true;}
 /// <summary>
 /// Moves the visual root 22% of the way toward the target each call, so repeated calls turn it
 /// smoothly. The model's local rotation is reset so only the root sets the facing.
 /// </summary>
 void Face(Vector3 at){if(model==null)model=Player.GetComponentInChildren<Chiikawa3DCharacter>();if(model==null)return;Vector3 direction=at-Player.transform.position;direction.y=0;if(direction.sqrMagnitude>.01f&&Player.VisualRoot!=null){Player.VisualRoot.rotation=Quaternion.Slerp(Player.VisualRoot.rotation,Quaternion.LookRotation(direction),.22f);model.transform.localRotation=Quaternion.identity;}}
 void SetAction(string action,float duration){if(model==null)model=Player.GetComponentInChildren<Chiikawa3DCharacter>();if(model!=null)model.SetAction(action,duration);}
 /// <summary>
 /// Parameters are copies, so zeroing y here only makes the distance ignore height.
 /// </summary>
 static float PlanarDistance(Vector3 a,Vector3 b){a.y=b.y=0;return Vector3.Distance(a,b);}
 /// <summary>
 /// Values below 100000 print as whole numbers, and larger ones in short scientific form, e.g.
 /// 123456 gives "1.2E5".
 /// </summary>
 static string Number(double amount){return amount<100000?amount.ToString("0"):amount.ToString("0.#E0");}
 /// <summary>
 /// The shadow flag also decides whether an outline shell is added. The collider is removed so
 /// decorations never block movement or clicks.
 /// </summary>
 GameObject Sphere(Transform parent,string name,Vector3 at,Vector3 size,string material,bool shadow=true){GameObject go=GameObject.CreatePrimitive(PrimitiveType.Sphere);go.name=name;go.transform.SetParent(parent,false);go.transform.localPosition=at;go.transform.localScale=size;Renderer r=go.GetComponent<Renderer>();r.sharedMaterial=Mat(material);r.shadowCastingMode=shadow?UnityEngine.Rendering.ShadowCastingMode.On:UnityEngine.Rendering.ShadowCastingMode.Off;if(shadow)AddCreatureOutline(go);RemoveCollider(go);return go;}
 GameObject Cube(Transform parent,string name,Vector3 at,Vector3 size,string material){GameObject go=GameObject.CreatePrimitive(PrimitiveType.Cube);go.name=name;go.transform.SetParent(parent,false);go.transform.localPosition=at;go.transform.localScale=size;Renderer r=go.GetComponent<Renderer>();r.sharedMaterial=Mat(material);r.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;RemoveCollider(go);return go;}
 /// <summary>
 /// Unity's cylinder primitive is 2 units tall, so half the length is the Y scale. Ink strokes get
 /// no outline. AddCreatureOutline loads its material once and silently skips outlines if none is
 /// found. Otherwise it adds a 1.045× shell that reuses the source mesh and casts no shadow.
 /// </summary>
 void Rod(Transform parent,Vector3 a,Vector3 b,float radius,string material){GameObject go=GameObject.CreatePrimitive(PrimitiveType.Cylinder);go.name="Tiny rounded stroke";go.transform.SetParent(parent,false);go.transform.localPosition=(a+b)*.5f;go.transform.localScale=new Vector3(radius*2,(b-a).magnitude*.5f,radius*2);go.transform.localRotation=Quaternion.FromToRotation(Vector3.up,(b-a).normalized);go.GetComponent<Renderer>().sharedMaterial=Mat(material);RemoveCollider(go);if(material!="ink")AddCreatureOutline(go);}void AddCreatureOutline(GameObject source){if(creatureOutline==null)creatureOutline=Resources.Load<Material>("Characters/ChiikawaOutline");if(creatureOutline==null)return;var outline=new GameObject("Cocoa drawn silhouette");outline.transform.SetParent(source.transform,false);outline.transform.localScale=Vector3.one*1.045f;outline.AddComponent<MeshFilter>().sharedMesh=source.GetComponent<MeshFilter>().sharedMesh;var renderer=outline.AddComponent<MeshRenderer>();renderer.sharedMaterial=creatureOutline;renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;renderer.receiveShadows=false;}
 /// <summary>
 /// lastFieldAttack starts as NaN to force the first rescale, and lastCharacter starts at -1 to
 /// force the first character swap. Mat builds one material per color key and caches it. Unknown
 /// keys such as "white" get the default near-white.
 /// </summary>
 readonly List<Creature> creatures=new List<Creature>();readonly List<FloatingLabel> labels=new List<FloatingLabel>();readonly List<Spark> sparks=new List<Spark>();readonly Dictionary<string,Material> materials=new Dictionary<string,Material>();readonly List<Mesh> creatureMeshes=new List<Mesh>();readonly Dictionary<string,Mesh> creatureMeshCache=new Dictionary<string,Mesh>();readonly bool[] keyboardFieldHeld=new bool[4],pointerFieldHeld=new bool[4];float attackClock=1;int lastCharacter=-1;double lastFieldAttack=double.NaN;Material Mat(string key){if(materials.TryGetValue(key,out Material cached))return cached;Color c;switch(key){case"coral":c=new Color(.94f,.59f,.57f);break;case"blue":c=new Color(.56f,.77f,.84f);break;case"gold":c=new Color(1,.83f,.42f);break;case"purple":c=new Color(.66f,.55f,.76f);break;case"pink":c=new Color(1,.66f,.72f);break;case"leaf":c=new Color(.43f,.68f,.46f);break;case"ink":c=new Color(.23f,.16f,.11f);break;case"cream":c=new Color(1,.94f,.82f);break;case"buggreen":c=new Color(.62f,.79f,.42f);break;case"darkgreen":c=new Color(.24f,.35f,.18f);break;case"leaflight":c=new Color(.76f,.87f,.56f);break;case"yellowsoft":c=new Color(1,.81f,.43f);break;case"bowlwood":c=new Color(.86f,.69f,.43f);break;case"darkwood":c=new Color(.43f,.29f,.16f);break;case"goldwood":c=new Color(.95f,.76f,.39f);break;case"wood":c=new Color(.71f,.51f,.28f);break;default:c=new Color(1,.99f,.96f);break;}
  // Tries the custom toon shader, then URP Lit, then Standard. _BaseColor is set as well because
  // URP shaders read that property and not color.
  Shader shader=Shader.Find("Chiikawa/PastelToon");if(shader==null)shader=Shader.Find("Universal Render Pipeline/Lit")??Shader.Find("Standard");cached=new Material(shader){name="Little garden runtime · "+key,color=c,enableInstancing=true};if(cached.HasProperty("_BaseColor"))cached.SetColor("_BaseColor",c);if(cached.HasProperty("_Smoothness"))cached.SetFloat("_Smoothness",.22f);materials.Add(key,cached);return cached;}
 /// <summary>
 /// The collider is disabled first so it stops acting before the deferred Destroy. Outside play
 /// mode DestroyImmediate is used, since Destroy is not allowed there.
 /// </summary>
 static void RemoveCollider(GameObject go){Collider c=go.GetComponent<Collider>();if(c==null)return;c.enabled=false;if(Application.isPlaying)Destroy(c);else DestroyImmediate(c);}
 /// <summary>
 /// Ends any running minigame, unlocks controls, unsubscribes from state changes, and frees every
 /// runtime material and mesh this component created.
 /// </summary>
 void OnDestroy(){if(FieldGame){FieldGame.End();FieldGame=null;}if(Player)Player.FieldControlsLocked=false;if(state!=null)state.Changed-=RefreshAppearance;foreach(var pair in materials)if(pair.Value!=null)Destroy(pair.Value);foreach(Mesh mesh in creatureMeshes)if(mesh!=null)Destroy(mesh);if(Instance==this)Instance=null;}
 /// <summary>
 /// Alive is derived only from Health &gt; 0. Position is the fixed spawn point used for distance
 /// and respawn, not the animated body position.
 /// </summary>
 sealed class Creature{public Transform Root,Body,Bar,Fill;public Vector3 Position;public double Health,MaxHealth;public float Phase,Respawn;public float HitFlash;public int Kind;public bool IsBoss;public bool Alive{get{return Health>0;}}}
 /// <summary>
 /// Age drives the rise, fade and removal in AnimateLabels, starting from the stored spawn
 /// Position.
 /// </summary>
 sealed class FloatingLabel{public Transform Root;public TextMesh Text;public Vector3 Position;public float Age;}
 /// <summary>
 /// Velocity is integrated each frame with gravity until Age passes 0.55 s.
 /// </summary>
 sealed class Spark{public Transform Root;public Vector3 Velocity;public float Age;}
}}
