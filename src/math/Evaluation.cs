using OpenTK;
using System.Runtime.CompilerServices;

namespace OTK3.math {
    /// <summary>
    /// delegates an evaluation to  the level set expression 
    /// of a particularmesh, this is where the user comes in
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    public delegate float Evaluation(Vector4 pos);
}
