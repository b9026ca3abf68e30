using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Encrypts the JSON that MultiplayerManager exchanges with the game service: AES-CBC with PKCS7
/// padding over UTF-8 text, Base64 on the wire. The key string is made 32 bytes by SHA-256 and the
/// IV string 16 bytes by MD5, so strings of any length serve.
/// </summary>
public class AES {
	private byte[] key;
	private byte[] iv;
	
	public AES(string key, string iv) {
		this.key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
		this.iv = MD5.HashData(Encoding.UTF8.GetBytes(iv));
	}
	
	public string Encrypt(string text) {
		using (Aes aes = Aes.Create()) {
			aes.Key = key;
			byte[] plain = Encoding.UTF8.GetBytes(text);
			return Convert.ToBase64String(aes.EncryptCbc(plain, iv, PaddingMode.PKCS7));
		}
	}
	
	public string Decrypt(string base64) {
		using (Aes aes = Aes.Create()) {
			aes.Key = key;
			byte[] cipher = Convert.FromBase64String(base64);
			return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, iv, PaddingMode.PKCS7));
		}
	}
}
