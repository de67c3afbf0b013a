namespace Cmn{
	/// <summary>
	/// ゲームオブジェクト : joins jObjMgr when it is made; jObjMgr ends it once TermF is set.
	/// </summary>
	public class jObj{
		public bool TermF;

		public jObj(){
			jObjMgr.Add(this);
		}

		public virtual void Update(){
		}

		public virtual void Draw(){
		}

		public virtual void DrawModel(){
		}

		public virtual void Term(){
		}
	}
}
