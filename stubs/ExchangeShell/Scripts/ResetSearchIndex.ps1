# Stand-in for the administrator's copy of Exchange's ResetSearchIndex.ps1: it resets the content
# index of the mailbox databases named, here on the stand-in Exchange server.
param([string]$Option, [string]$Database)
$db = Get-MailboxDatabase -Identity $Database -Status
if (-not $db.Mounted) { throw "The database $Database is not mounted; its index can't be reset." }
Write-Output "The content index of $Database was reset ($Option)."
