/*
 * Holds text styling; the constructor sets size, indent and color, leaving the rule and bold flags
 * false.
 */
using OpenTK;

namespace OTK3.basic {
	class TextFormat {
		public float size = 1;
		public float leftIndent;
		public Vector4 color;
		public bool ruleAbove;
		public bool ruleBelow;
		public bool bold;

		public TextFormat(float size, float leftIndent, Vector4 color){
			this.size=size;
			this.leftIndent=leftIndent;
			this.color=color;		
		}
	}
}
