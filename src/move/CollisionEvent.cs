/*
 * Records a contact between two entities, each given as a numeric id plus a string key, with a
 * direction vector; the constructor sets every new event to the Create state.
 */
using OpenTK;

namespace OTK3.move
{
  internal class CollisionEvent
  {
    public uint eCandidate;
    public string keyCandidate;
    public uint eOpponent;
    public string keyOpponent;
    public Vector3 dir;
    public CollisionState state;

    public CollisionEvent(
      uint eCandidate,
      string keyCandidate,
      uint eOpponent,
      string keyOpponent,
      Vector3 dir)
    {
      this.eCandidate = eCandidate;
      this.keyCandidate = keyCandidate;
      this.eOpponent = eOpponent;
      this.keyOpponent = keyOpponent;
      this.dir = dir;
      state = CollisionState.Create;
    }
  }
}
