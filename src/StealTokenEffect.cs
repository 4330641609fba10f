/*
 * Asks the server to steal a token from the affected character when the effect is queued, then
 * plays a success or failure animation when it is applied. OnQueue marks the effect as waiting and
 * sends the request for the current game mode. StealTokenResponse turns the reply into a Status.
 * ApplySpecial waits up to two real-time seconds for the status to leave WaitingForServer, then
 * spawns the steal-token prefab on the caster and picks its text from the status.
 * AlterSkillDescription appends the time left until the daily reset to a skill description.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using I2.Loc;
using ServerObjects;
using UnityEngine;

public class StealTokenEffect : Effect
{
    public override void OnQueue()
    {
        base.OnQueue();
        
        // Set before the request so that ApplySpecial knows to wait for the reply.
        status = Status.WaitingForServer;
        switch( BattleInitData.gameMode )
        {
            // DailyDungeon calls the daily-dungeon message and Tower calls the tower message.
            case GameMode.DailyDungeon : ServerManager.Instance.SendMSG_stealTokenDailyDungeon( caster.character.unitID, applyTo.character.id, StealTokenResponse );
            break;
            
            case GameMode.Tower : ServerManager.Instance.SendMSG_stealTokenTower( caster.character.unitID, applyTo.character.id, StealTokenResponse );
            break;
            
            case GameMode.DraftDungeon : ServerManager.Instance.SendMSG_stealTokenDraftDungeon( caster.character.unitID, applyTo.character.id, StealTokenResponse );
            break;

            case GameMode.Arena : 
            {
                // Arena passes the target's unit id, the PVP id and the opponent's user id.
                ServerManager.Instance.SendMSG_stealTokenPVP( caster.character.unitID, applyTo.character.unitID, BattleInitData.pvpID, BattleInitData.pvpOpponentData.userID, StealTokenResponse );
            }
            break;

            case GameMode.Tournament : 
            {
                // Tournament takes the caster's unit id from the current user's unit with the same
                // class id.
                ServerManager.Instance.SendMSG_stealTokenTournamentEvent( BattleInitData.pvpOpponentData.userID, BlitzHelper.currentUser.GetUnitByClassID( caster.character.classID ).unitID, applyTo.character.unitID, StealTokenResponse );
            }
            break;

            // Every other mode is sent as PVE, using the enemy's battle id and the battle key.
            default : ServerManager.Instance.SendMSG_stealTokenPVE( caster.character.unitID, applyTo.character.battleEnemyID, BattleInitData.battleOverKey, StealTokenResponse );
            break;
        }
    }

    void StealTokenResponse( ServerObj_Response resp )
    {
        // A null or unsuccessful response is an error and leaves the stored token counts
        // untouched.
        if( resp == null || !resp.success )
        {
            status = Status.FailError;
            return;
        }
        
        // The counts are copied from every successful response, whether or not the steal itself
        // succeeded.
        BattleInitData.stealTokenCounts = resp.stealTokenCounts;
        // A true result wins over any error. Error codes 1 and 2 map to their own failures, other
        // errors are logged as FailError, and a false result with no error is FailChance.
        if( resp.stealTokenResult == true )
        {
            status = Status.Success;
        }
        else if( resp.error != null && resp.errorCode == 1 )
        {
            status = Status.FailLimitReached;
        }
        else if( resp.error != null && resp.errorCode == 2 )
        {
            status = Status.FailInvalidRarity;
        }
        else if( resp.error != null )
        {
            Debug.LogError( "Steal token had an error: " + resp.error );
            status = Status.FailError;
        }
        else
        {
            status = Status.FailChance;
        }
    }
    
    /// <summary>
    /// Progress of the server request, read by ApplySpecial to choose the text.
    /// </summary>
    enum Status
    {
        None,
        WaitingForServer,
        Success,
        FailChance,
        FailLimitReached,
        FailInvalidRarity,
        FailError,
    }
    Status status = Status.None;
    
    public override IEnumerator ApplySpecial( int hitNumber = -1 )
    {
        base.ApplySpecial( -1 );

        // Wait for the server to finish
        float timeOut = Time.realtimeSinceStartup + 2; // 2 seconds is much longer than the server takes - usually < 0.2
        // Real time is used, so the wait is not stretched or shortened by the game's time scale.
        while( status == Status.WaitingForServer && Time.realtimeSinceStartup < timeOut )
        {
            yield return null;
        }
        // On a timeout the status is still WaitingForServer, so it falls to the default failure
        // text below.
        if( Time.realtimeSinceStartup >= timeOut )
        {
            Debug.LogError( "Steal token waiting for server response timed out!  This will be shown as a failure by chance now, but might still be rewarded at the end." );
        }
        
        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>( "Steal_Token" );
        // If the prefab does not load, nothing is shown.
        if( prefab != null )
        {
            GameObject go = Object.Instantiate( prefab );
            // Parented to the caster's mid marker, with a reset local transform so that it sits on
            // the marker.
            go.transform.SetParent( caster.battleChar.midMarker );
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            var fx = go.GetComponent<StealTokenFX>();
            
            // Display the victory or failure text
            switch( status )
            {
                case Status.Success : fx.PlaySuccess( ScriptLocalization.TXT_SCRIPTS_BattleUI_StealToken_Success, applyTo.character.image );
                break;
                
                case Status.FailLimitReached : fx.PlayFailure( ScriptLocalization.TXT_SCRIPTS_BattleUI_StealToken_StealLimitReached );
                break;
                
                case Status.FailInvalidRarity : fx.PlayFailure( ScriptLocalization.TXT_SCRIPTS_BattleUI_StealToken_InvalidRarity );
                break;
                
                // FailChance, FailError, WaitingForServer and None all show the generic failure
                // text.
                default : fx.PlayFailure( ScriptLocalization.TXT_SCRIPTS_BattleUI_StealToken_Failure );
                break;
            }
        }
    }

    public static string AlterSkillDescription( Skill skill, string description )
    {
        string timeLocalize = ScriptLocalization.Data_GSSkill_description_StealTokenResetsIn;
        // Seconds until the next day, formatted with day, hour, minute and second letters, fill
        // the localized string after a blank line.
        string timeLeft = TimeStringConverter.SecToString( DBTimeHelper.GetSecsTillNextDay(), TimeStringConverter.timeFormat.dayHourMinSec_Letters );
        description = description + "\n\n" + string.Format( timeLocalize, timeLeft );
        return description;
    }
}
