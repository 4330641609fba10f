using System.Collections.Generic;
using Core;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{

	/// <summary>
	/// Animation handler that is specific to the Spine animation library.
	/// </summary>
	public partial class UISpineAnimationHandler : UIBaseAnimationHandler 
	{
		public UISpineAnimationHandler()
		{
			m_AnimationName = string.Empty;
			m_SkinName = string.Empty;
			// -1 marks that no target has been registered, which OnAnimationEnd checks for.
			m_InstanceID = -1;
		}

		/// <summary>
		/// Will return whether or not the animation will loop.
		/// </summary>
		public override bool IsContentLooped() => m_Loop;
		
		/// <summary>
		/// Will return the duration of the animation. If no animation is set, 0 will be returned.
		/// </summary>
		public override float GetContentDuration() => m_Loop ? Mathf.Infinity : m_ContentDuration;

		/// <summary>
		/// Returns the component target of the animation.
		/// </summary>
		public SkeletonGraphic GetTarget() => m_Target;

		/// <summary>
		/// Returns the name of the animation specified.
		/// </summary>
		protected override string GetContentName() => m_AnimationName;

		/// <summary>
		/// Start settings are written before Initialize(true) so the rebuilt skeleton uses them; an
		/// empty skin name leaves the current skin alone.
		/// </summary>
		protected override void StartAnimation()
		{
			if( m_Target == null )
			{
				Debug.LogError("UISpineAnimationHandler.StartAnimation: No target set.", gameObject);
				return;
			}

			// IDs are added once per start, so several handlers sharing one graphic each hold an
			// entry.
			m_InstanceID = m_Target.GetInstanceID();
			s_ActiveTargets.Add( m_InstanceID );
			
			// Set the current animation of the object.
			m_Target.startingAnimation = m_AnimationName;
			// If a skin name exists, then set the skin of the target.
			if( !string.IsNullOrEmpty(m_SkinName) ) m_Target.initialSkinName = m_SkinName;
			// Set whether or not to loop the animation.
			m_Target.startingLoop = m_Loop;
			// Initialize the skeleton graphic with the above provided information.
			m_Target.Initialize( true );

			// If the gameobject is not already active, then make the object active.
			if( !m_Target.gameObject.activeSelf )
			{
				// Set the color to 0 alpha so that we don't see the first frame.
				m_Target.color	= Core.Util.NewColor( m_Target.color, 0f );
				// Set the burned frames to 0 so that we don't instantly set the color to opaque.
				m_BurnedFrames	= 0;
				// Make the target active.
				m_Target.gameObject.SetActive( true );
			}
		}

		protected override void OnAnimationUpdate()
		{
			if( m_Target == null )
			{
				return;
			}

			// If the transition has been completed, then just return.
			if( m_BurnedFrames >= BAD_FRAME_COUNT )
			{
				return;
			}

			// If we havn't burned enough frames, then do so now.
			m_BurnedFrames++;
			// If the transition has been completed after advancing a frame, then fix the graphic alpha.
			if( m_BurnedFrames == BAD_FRAME_COUNT )
			{
				// Alpha returns only after BAD_FRAME_COUNT updates, so the frames drawn before the
				// skeleton settles stay invisible.
				m_Target.color = Core.Util.NewColor( m_Target.color, 1f );
			}
		}

		protected override void OnAnimationEnd( bool interrupted )
		{
			// A negative ID means no target was ever registered, so there is nothing to release.
			if( m_InstanceID < 0 )
			{
				return;
			}

			// Remove takes out a single entry, so another handler still running on this target
			// keeps it visible.
			s_ActiveTargets.Remove( m_InstanceID );
			// If the target has not been destroyed and no other target has the same instance ID, then deactivate
			//  this game object.
			if( m_Target != null && !s_ActiveTargets.Contains(m_InstanceID) )
			{
				m_Target.gameObject.SetActive( false );
			}
		}

		/// <summary>
		/// Is called when the animation handler needs to validate the content of the animation.
		/// </summary>
		protected override void OnContentValidation()
		{
			if( m_Target == null )
			{
				m_ContentDuration = 0f;
				return;
			}

			if( m_Target.SkeletonData == null )
			{
				m_ContentDuration = 0f;
				return;
			}

			// A missing target, skeleton data or animation name leaves the duration at 0.
			Spine.Animation animation	= m_Target.SkeletonData.FindAnimation( m_AnimationName );
			if( animation == null )
			{
				m_ContentDuration = 0f;
				return;
			}

			m_ContentDuration = animation.Duration;
		}

		// Values
		private static List<int> s_ActiveTargets = new List<int>();
		private static readonly int BAD_FRAME_COUNT = 2;
	}
}
