/*
 * Keeps an ordered list of algorithm names. Queries read one list, while every edit is applied to
 * one or more write lists, so several lists can be edited as one. The read list is normally also a
 * write list, so edits show up in reads. Inserting a name that is already present moves it instead
 * of adding a duplicate. All reordering inserts a copy at the target position and then removes the
 * old entry. A separate default set is kept for Reset with no arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.SSH.Core
{
   public class SSHAlgorithmList : IList<string>
   {
      /// <summary>
      /// With no defaults, Reset with no arguments only clears the list, since AddRange ignores
      /// null.
      /// </summary>
      public SSHAlgorithmList ()
      {
         var defaultList = new List<string>();
         this.Initialize( null, defaultList, defaultList );
      }

      public SSHAlgorithmList ( params object[] defaultAlgorithms )
      {
         var defaultList = SSHAlgorithmList.GetAlgorithmListFromParams( defaultAlgorithms );
         // The working list is a copy, so edits never change the default set that Reset restores.
         var target = new List<string>( defaultList );
         this.Initialize( defaultList, target, target );
      }

      public SSHAlgorithmList ( IEnumerable<string> defaultAlgorithms, IList<string> readTarget, params IList<string>[] targets )
      {
         this.Initialize( defaultAlgorithms, readTarget, targets );
      }

      /// <summary>
      /// Combines existing lists: the write targets of every given list are gathered, so one edit
      /// reaches all of them. The read target and defaults come from the first two arguments, and
      /// the null passed to Initialize is replaced right after.
      /// </summary>
      public SSHAlgorithmList ( SSHAlgorithmList defaultAlgorithms, SSHAlgorithmList readTarget, params SSHAlgorithmList[] targets )
      {
         var targetList = new List<IList<string>>();

         foreach( SSHAlgorithmList target in targets )
         {
            foreach( IList<string> writeTarget in target.WriteTargetsInternal )
            {
               targetList.Add( writeTarget );
            }
         }

         this.Initialize( defaultAlgorithms.DefaultAlgorithmsInternal, readTarget.ReadTargetInternal, null );
         this.WriteTargetsInternal = targetList;
      }

      private void Initialize ( IEnumerable<string> defaultAlgorithms, IList<string> readTarget, params IList<string>[] targets )
      {
         this.DefaultAlgorithmsInternal = defaultAlgorithms;
         this.ReadTargetInternal = readTarget;
         this.WriteTargetsInternal = targets;
      }

      public static IEnumerable<string> GetAlgorithmListFromParams ( params object[] items )
      {
         if( ( items == null ) || ( items.Length == 0 ) )
            return new string[ 0 ];

         // A string[] passed directly arrives as this array through array covariance and is
         // returned as is, without dropping empty names; separate string arguments arrive in an
         // object array and go through the loop.
         if( items is IEnumerable<string> )
            return ( IEnumerable<string> )items;

         var returnValue = new List<string>();
         foreach( object item in items )
         {
            SSHAlgorithmList sshAlgorithmList;
            IEnumerable<string> enumerable;
            string currentString;

            // A nested list contributes its current read-target contents, not its defaults.
            if( ( sshAlgorithmList = item as SSHAlgorithmList ) != null )
            {
               returnValue.AddRange( sshAlgorithmList.ReadTargetInternal );
               continue;
            }
            else if( ( enumerable = item as IEnumerable<string> ) != null )
            {
               returnValue.AddRange( enumerable );
               continue;
            }
            // when writing on multiple lines, the current string from the argument list can sometimes add empty items.
            // only a string will be nullable, so we do not need to check further.
            else if( ( currentString = item as string ) != null )
            {
               if( !String.IsNullOrEmpty( currentString ) )
                  returnValue.Add( currentString );

               continue;
            }
            else
               throw new ArgumentException( "The algorithm list parameter array contains an unrecognized type: " + item.GetType().ToString(), "items" );
         }

         return returnValue;
      }

      protected IEnumerable<string> DefaultAlgorithmsInternal;
      public IEnumerable<string> DefaultAlgorithms
      {
         get
         {
            return this.DefaultAlgorithmsInternal;
         }
         set
         {
            this.DefaultAlgorithmsInternal = value;
         }
      }

      protected IList<string> ReadTargetInternal;
      protected IEnumerable<IList<string>> WriteTargetsInternal;

      public void Reset ( params string[] algorithms )
      {
         this.Clear();
         // With no arguments the defaults are restored; for example, after Reset("a", "b") the
         // list is a, b, and a later Reset() brings back the defaults.
         if( ( algorithms == null ) || ( algorithms.Length == 0 ) )
            this.AddRange( this.DefaultAlgorithmsInternal );
         else
            this.AddRange( algorithms );
      }

      public void Reset ( IEnumerable<string> algorithms )
      {
         this.Clear();
         if( algorithms != null )
            this.AddRange( algorithms );
      }

      public void AddRange ( IEnumerable<string> algorithms )
      {
         if( algorithms != null )
         {
            foreach( string algorithm in algorithms )
            {
               this.Add( algorithm );
            }
         }
      }

      public void AddFirst ( string algorithm )
      {
         this.Insert( 0, algorithm );
      }

      public void Remove ( IEnumerable<string> algorithms )
      {
         foreach( string algorithm in algorithms )
         {
            this.Remove( algorithm );
         }
      }

      public bool MoveToFirst ( string algorithm )
      {
         return this.MoveToIndex( algorithm, 0 );
      }

      /// <summary>
      /// The target index advances by one per name, so the given names end up at the front in the
      /// given order: a, b, c, d with c then a gives c, a, b, d.
      /// </summary>
      public void MoveToFirst ( IEnumerable<string> algorithms )
      {
         int count = 0;
         foreach( string algorithm in algorithms )
         {
            this.MoveToIndex( algorithm, count++ );
         }
      }

      public bool MoveToLast ( string algorithm )
      {
         // Count is one past the end, so the copy lands last and the old entry is removed: moving
         // a in a, b, c gives b, c, a.
         return this.MoveToIndex( algorithm, this.Count );
      }

      public void MoveToLast ( IEnumerable<string> algorithms )
      {
         foreach( string algorithm in algorithms )
         {
            this.MoveToLast( algorithm );
         }
      }

      public bool MoveToIndex ( string algorithm, int targetIndex )
      {
         int sourceIndex = this.IndexOf( algorithm );

         return this.MoveToIndex( algorithm, sourceIndex, targetIndex );
      }

      public bool MoveToIndex ( int index, int targetIndex )
      {
         if( index >= 0 )
         {
            string algorithm = this[ index ];
            return this.MoveToIndex( algorithm, index, targetIndex );
         }

         return false;
      }

      /// <summary>
      /// Returns false when index is negative, meaning the name was not found, and returns true
      /// without any change when the name is already in place. Example: moving c from 2 to 0 in a,
      /// b, c, the insert gives c, a, b, c; the old entry has shifted to 3, and removing it leaves
      /// c, a, b.
      /// </summary>
      public bool MoveToIndex ( string algorithm, int index, int targetIndex )
      {
         if( index >= 0 )
         {
            if( index != targetIndex )
            {
               this.InsertCore( targetIndex, algorithm );

               // If the insertion point is less than the current position, we need to remove the item 
               // from next index, since it will have ben moved because of the Insert.
               if( index > targetIndex )
                  index++;

               this.RemoveAt( index );
            }
            return true;
         }

         return false;
      }

      /// <summary>
      /// MoveToIndex within one write target, at that target's own index of the name, so targets
      /// whose contents differ each move their own entry.
      /// </summary>
      private static void MoveInTarget ( IList<string> target, string algorithm, int index, int targetIndex )
      {
         if( index != targetIndex )
         {
            target.Insert( targetIndex, algorithm );
            target.RemoveAt( ( index > targetIndex ) ? index + 1 : index );
         }
      }

      /// <summary>
      /// Unlike Insert, adds the name to every write target without checking for an existing copy,
      /// which MoveToIndex needs for its temporary duplicate.
      /// </summary>
      protected void InsertCore ( int index, string item )
      {
         foreach( IList<string> target in this.WriteTargetsInternal )
         {
            target.Insert( index, item );
         }
      }

      #region IList<string> Members

      public int IndexOf ( string item )
      {
         return this.ReadTargetInternal.IndexOf( item );
      }

      /// <summary>
      /// When a target already holds the name, its existing entry is moved to index instead of a
      /// second copy being inserted.
      /// </summary>
      public void Insert ( int index, string item )
      {
         foreach( IList<string> target in this.WriteTargetsInternal )
         {
            int currentIndex = target.IndexOf( item );

            // if it is currently in the list, move it.
            if( currentIndex >= 0 )
               SSHAlgorithmList.MoveInTarget( target, item, currentIndex, index );
            else
               target.Insert( index, item );
         }
      }

      public void RemoveAt ( int index )
      {
         foreach( IList<string> target in this.WriteTargetsInternal )
         {
            target.RemoveAt( index );
         }
      }

      public string this[ int index ]
      {
         get
         {
            return this.ReadTargetInternal[ index ];
         }
         // A value already present is moved to index rather than duplicated; otherwise the entry
         // at index is overwritten.
         set
         {
            foreach( IList<string> target in this.WriteTargetsInternal )
            {
               int currentIndex = target.IndexOf( value );

               // if it is currently in the list, move it.
               if( currentIndex >= 0 )
                  SSHAlgorithmList.MoveInTarget( target, value, currentIndex, index );
               else
                  target[ index ] = value;
            }
         }
      }

      #endregion

      #region ICollection<string> Members

      /// <summary>
      /// Appends at the read list's count, so a name already present moves to the end: a, b, c with
      /// Add("a") becomes b, c, a.
      /// </summary>
      public void Add ( string item )
      {
         int insertIndex = this.Count;
         this.Insert( insertIndex, item );
      }

      public void Clear ()
      {
         foreach( IList<string> target in this.WriteTargetsInternal )
         {
            target.Clear();
         }
      }

      public bool Contains ( string item )
      {
         return this.ReadTargetInternal.Contains( item );
      }

      public void CopyTo ( string[] array, int arrayIndex )
      {
         this.ReadTargetInternal.CopyTo( array, arrayIndex );
      }

      /// <summary>
      /// Count, Contains, enumeration and copying all read from the read target only.
      /// </summary>
      public int Count
      {
         get
         {
            return this.ReadTargetInternal.Count;
         }
      }

      public bool IsReadOnly
      {
         get
         {
            return this.ReadTargetInternal.IsReadOnly;
         }
      }

      /// <summary>
      /// The result reflects only the last write target.
      /// </summary>
      public bool Remove ( string item )
      {
         bool result = false;

         foreach( IList<string> target in this.WriteTargetsInternal )
         {
            result = target.Remove( item );
         }

         return result;
      }

      #endregion

      #region IEnumerable<string> Members

      public IEnumerator<string> GetEnumerator ()
      {
         return this.ReadTargetInternal.GetEnumerator();
      }

      #endregion

      #region IEnumerable Members

      IEnumerator IEnumerable.GetEnumerator ()
      {
         return this.ReadTargetInternal.GetEnumerator();
      }

      #endregion


      #region Object Members

      public string ToString ( string separator )
      {
         return SSHNameList.ToString( this.ReadTargetInternal, separator );
      }

      public override string ToString ()
      {
         return SSHNameList.ToString( this.ReadTargetInternal );
      }

      #endregion
   }
}
