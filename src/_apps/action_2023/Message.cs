/*
 * Carries a typed event with a collision. The key string is split at '#': the first part becomes
 * item and the second becomes key, and without a '#' the whole string is the key while item stays
 * empty.
 */
using System;

namespace OTK3._apps.action_2023
{
    class Message
    {
        public string type;
        public string item = "";
        public string key;

        public move.CollisionEvent collision;

        public Message(string type, string keyString ,move.CollisionEvent collision)
        {
            var keys = keyString.Split('#');
            this.type = type;
            this.collision = collision;

            if (keys.Length > 1)
            {
                item = keys[0];
                key = keys[1];
            }
            else
            {
                key = keys[0];
            }
        }
    }
}
