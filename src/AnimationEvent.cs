/*
 * Gives animation clips parameterless methods, each playing one SoundEffect category and index
 * through the SoundEffect singleton, so a clip event can trigger the sound by method name.
 */
using UnityEngine;

public class AnimationEvent : MonoBehaviour
{

	public void StickSoundShake()
	{
		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Special, 4);
	}

	public void StickSoundExplosion()
	{
		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 1);
	}

	public void SpoonSoundPong()
	{
		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 2);
	}

	public void SpoonSoundMagic()
	{
		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 1);
	}

	public void PuddingSouncShake()
	{
		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 4);
	}

	public void PuddingSoundExplosion()
	{
		Singleton<SoundEffect>.Instance.PlaySound(SoundEffect.Explosion, 3);
	}
}
