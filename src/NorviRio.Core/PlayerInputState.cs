/*
 * Holds one tick of player input as eight button flags and an aim angle, with full and delta
 * binary encodings. The full form writes all eight flags and then the angle wrapped and quantized
 * to steps of 0.01 within 0 to 360. The delta form writes two change flags, then only the groups
 * that changed, then the angle as a delta. Each reader must consume fields in the same order as
 * its writer and decode against the same previous input.
 */
using System.Text;
using Neon.Core;
using Neon.Core.IO;

namespace NorviRio.Core
{
	public struct PlayerInputState
	{
		public bool MoveUp;
		public bool MoveDown;
		public bool MoveLeft;
		public bool MoveRight;
		public bool Fire;
		public bool IsSecondary;
		public bool UsePerk;
		public bool Dodge;
		public float Angle;

		public void Serialize( DataWriter writer )
		{
			writer.WriteBool( MoveUp );
			writer.WriteBool( MoveDown );
			writer.WriteBool( MoveLeft );
			writer.WriteBool( MoveRight );
			writer.WriteBool( Fire );
			writer.WriteBool( IsSecondary );
			writer.WriteBool( UsePerk );
			writer.WriteBool( Dodge );
			// The angle is wrapped into the 0 to 360 range before being quantized to 0.01.
			writer.WriteSingle( MathUtils.WrapAngle(Angle), 0.0f, 360.0f, 0.01f );
		}

		public void Deserialize( DataReader reader )
		{
			MoveUp = reader.ReadBool();
			MoveDown = reader.ReadBool();
			MoveLeft = reader.ReadBool();
			MoveRight = reader.ReadBool();
			Fire = reader.ReadBool();
			IsSecondary = reader.ReadBool();
			UsePerk = reader.ReadBool();
			Dodge = reader.ReadBool();
			Angle = reader.ReadSingle( 0.0f, 360.0f, 0.01f );
		}

		public void SerializeDelta( PlayerInputState prev, DataWriter writer )
		{
			// Example: if only Fire changes, the flags false and true are written, then four
			// action bools; the movement group is omitted.
			bool moveHasChanged = (prev.MoveUp != MoveUp) || (prev.MoveDown != MoveDown) || (prev.MoveLeft != MoveLeft) || (prev.MoveRight != MoveRight);
			bool actionHasChanged = (prev.Fire != Fire) || (prev.IsSecondary != IsSecondary) || (prev.UsePerk != UsePerk) || (prev.Dodge != Dodge);

			writer.WriteBool( moveHasChanged );
			writer.WriteBool( actionHasChanged );

			if ( moveHasChanged )
			{
				writer.WriteBool( MoveUp );
				writer.WriteBool( MoveDown );
				writer.WriteBool( MoveLeft );
				writer.WriteBool( MoveRight );
			}
			
			if ( actionHasChanged )
			{
				writer.WriteBool( Fire );
				writer.WriteBool( IsSecondary );
				writer.WriteBool( UsePerk );
				writer.WriteBool( Dodge );
			}

			// The angle is always written as a delta, whatever the change flags say.
			writer.WriteSingleDelta( prev.Angle, Angle, 0.01f, true );
		}

		public void DeserializeDelta( PlayerInputState prev, DataReader reader )
		{
			var moveChanged = reader.ReadBool();
			var actionChanged = reader.ReadBool();

			if ( moveChanged )
			{
				MoveUp = reader.ReadBool();
				MoveDown = reader.ReadBool();
				MoveLeft = reader.ReadBool();
				MoveRight = reader.ReadBool();
			}
			else
			{
				// Unchanged groups are copied from prev, so a wrong prev silently corrupts the
				// result.
				MoveUp = prev.MoveUp;
				MoveDown = prev.MoveDown;
				MoveLeft = prev.MoveLeft;
				MoveRight = prev.MoveRight;
			}

			if ( actionChanged )
			{
				Fire = reader.ReadBool();
				IsSecondary = reader.ReadBool();
				UsePerk = reader.ReadBool();
				Dodge = reader.ReadBool();
			}
			else
			{
				Fire = prev.Fire;
				IsSecondary = prev.IsSecondary;
				UsePerk = prev.UsePerk;
				Dodge = prev.Dodge;
			}

			Angle = reader.ReadSingleDelta( prev.Angle, 0.01f, true );
		}

		/// <summary>
		/// Lists the held flags followed by the angle, for example "Up Fire Angle 90".
		/// </summary>
		public override string ToString()
		{
			var str = new StringBuilder();

			// Directional inputs
			if ( MoveUp )
				str.Append( "Up " );
			if ( MoveDown )
				str.Append( "Down " );
			if ( MoveLeft )
				str.Append( "Left " );
			if ( MoveRight )
				str.Append( "Right " );

			// Actions
			if ( Fire )
				str.Append( "Fire " );
			if ( IsSecondary )
				str.Append( "IsSecondary " );
			if ( UsePerk )
				str.Append( "UsePerk " );
			if ( Dodge )
				str.Append( "Dodge " );

			// Angle
			str.Append( "Angle " + Angle );

			return str.ToString();
		}
	}
}
