using System.Collections.Generic;

namespace Cmn{
	/// <summary>
	/// オブジェクト管理 : updates, draws and ends every jObj.
	/// </summary>
	public static class jObjMgr{
		private static List<jObj> Objs = new List<jObj>();

		internal static void Add(jObj aObj){
			Objs.Add(aObj);
		}

		/// <summary>
		/// Objects made during the update join the end of the list and are updated too; then each
		/// object whose TermF is set is ended and dropped.
		/// </summary>
		public static void Update(){
			for (int I = 0; I < Objs.Count; I++){
				Objs[I].Update();
			}
			for (int I = 0; I < Objs.Count; I++){
				if (Objs[I].TermF){
					jObj O = Objs[I];
					Objs.RemoveAt(I--);
					O.Term();
				}
			}
		}

		public static void Draw(){
			foreach (jObj O in Objs){
				O.Draw();
			}
		}

		public static void DrawModel(){
			foreach (jObj O in Objs){
				O.DrawModel();
			}
		}

		/// <summary>
		/// 全部終了
		/// </summary>
		public static void Term(){
			List<jObj> WkObjs = Objs;
			Objs = new List<jObj>();
			foreach (jObj O in WkObjs){
				O.Term();
			}
		}
	}
}
