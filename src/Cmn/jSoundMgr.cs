using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Cmn{
	/// <summary>
	/// 音 : plays the sound of a name from Content/Sound, and holds the built-in music.
	/// </summary>
	public class jSoundMgr{
		public Song bgm;
		private ContentManager CM;
		private Dictionary<string, SoundEffectInstance> Insts = new Dictionary<string, SoundEffectInstance>();

		public jSoundMgr(Game aGame){
			CM = new ContentManager(aGame.Services);
			bgm = CM.Load<Song>("Content/Sound/bgm");
		}

		/// <summary>
		/// 前の同じ音は止めてから鳴らす
		/// </summary>
		public void Play(string aName){
			Play(aName, false);
		}

		/// <summary>
		/// aOverF なら前の同じ音に重ねて鳴らす
		/// </summary>
		public void Play(string aName, bool aOverF){
			SoundEffect SE = CM.Load<SoundEffect>("Content/Sound/" + aName);
			if (aOverF){
				SE.Play();
				return;
			}
			SoundEffectInstance Inst;
			if (Insts.TryGetValue(aName, out Inst)){
				Inst.Stop();
			}
			else{
				Inst = SE.CreateInstance();
				Insts[aName] = Inst;
			}
			Inst.Play();
		}
	}
}
