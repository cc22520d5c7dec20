using OTK3._main;
using OTK3.basic;
using OTK3.mesh;

namespace OTK3.move {
    /// <summary>
    /// editor state to be carried along when
    /// executing mesh edit and add operations
    /// </summary>
    internal struct EditorState {

        /// <summary>
        /// Navigator's ray in global view direction
        /// </summary>
        public Ray3D ray;
        /// <summary>
        /// Navigator's ray at begin of mouse button down
        /// </summary>
        public Ray3D ray0;
        /// <summary>
        /// current camera handle
        /// </summary>
        public string cam;
        /// <summary>
        /// all about camera
        /// </summary>
        public System3D camSys;
        /// <summary>
        /// if editor has input focus
        /// </summary>
        public bool focus;
        /// <summary>
        /// Navigator's input state
        /// </summary>
        public InputData input;
        /// <summary>
        /// alt key clicked
        /// </summary>
        public bool altLeft;
        /// <summary>
        /// alt control key clicked
        /// </summary>
        public bool ctrlLeft;
        /// <summary>
        /// remove
        /// </summary>
        public bool kill;
        /// <summary>
        /// set model center as pivot in local system
        /// </summary>
        public bool doSetPivot;
        /// <summary>
        /// for selection purposes
        /// </summary>
        public bool select;


        /// <summary>
        /// for selection purposes
        /// </summary>
        public bool click;
        /// <summary>
        /// Current button state, while lDown is the state at the first press.
        /// </summary>
        public bool down;
        /// <summary>
        /// global motion mode
        /// </summary>
        public bool globalUp;
        /// <summary>
        /// initial click state
        /// </summary>
        public bool lClick;
        /// <summary>
        /// initial button state
        /// </summary>
        public bool lDown;


        /// <summary>
        /// invert CSG
        /// </summary>
        public bool flip;

        /// <summary>
        /// model currently marked for modification
        /// </summary>
        public SDFMesh obj;
    }
}
