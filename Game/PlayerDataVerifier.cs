/*
 * Tracks whether serialized player data differs from what the server last confirmed, by comparing
 * MD5 hashes of the UTF-8 text. IsUpdateRequired returns the new hash when the data differs; the
 * caller stores it with PlayerDataAboutToSend, and once the server accepts it,
 * SuccessfulServerUpdate makes it the reference.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

public class PlayerDataVerifier {
	private byte[] serverPlayerHash;
	private byte[] waitingForUpdatePlayerHash; //the data which there was sent but the server wasnt notified yet
	
	public void PlayerDataAboutToSend( byte[] playerDataHash ){
		waitingForUpdatePlayerHash = playerDataHash;
	}
	
	public void SuccessfulServerUpdate(){
		serverPlayerHash = waitingForUpdatePlayerHash;
		// A second success call without a new send leaves serverPlayerHash null, so the next check
		// reports a change.
		waitingForUpdatePlayerHash = null;
	}
	
	public bool IsUpdateRequired( string currentPlayerSerialized, out byte[] playerHash ){
		byte[] currentPlayerHash = GetHash( currentPlayerSerialized ); 
		if ( !IsDataIdentical( currentPlayerHash ) ){
			playerHash = currentPlayerHash;
			return true;
		}else{
			playerHash = null;
			return false;
		}
	}
	
	private bool IsDataIdentical( byte[] currentPlayerHash ){
		
		// With no confirmed hash yet, any data counts as changed.
		if (serverPlayerHash!= null && currentPlayerHash.Length == serverPlayerHash.Length){
			int i = 0;
			while (i < currentPlayerHash.Length){
	            if (currentPlayerHash[i] != serverPlayerHash[i])
	            {
	                break;
	            }
	            i++;
        	}
			
			if (i == currentPlayerHash.Length){
				Debug.Log("Player Data Identical");
			}
			return (i == currentPlayerHash.Length);
		}
		
		return false;
	}
	
	private static byte[] GetHash(string inputString) {
	    using (HashAlgorithm algorithm = MD5.Create()) {
	        return algorithm.ComputeHash(Encoding.UTF8.GetBytes(inputString));
	    }
	}
}
