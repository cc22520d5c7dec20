namespace OTK3._apps.action_2023 {
    /// <summary>
    /// collision states
    /// </summary>
    internal enum CollState {
        /// <summary>
        /// Values are explicit and match those of move.CollisionState.
        /// </summary>
        LEAVE = 0,
        TOUCH = 1,
        ENTER = 2,
        CREATE = 3,
    }
}
